using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

/// <summary>Registered in App.xaml.cs; nothing calls it yet.</summary>
public class NetworkDiagnosticsService : INetworkDiagnosticsService
{
}
