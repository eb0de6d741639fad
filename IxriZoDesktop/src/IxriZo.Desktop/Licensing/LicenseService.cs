namespace IxriZo.Desktop.Licensing;

/// <summary>Registered in App.xaml.cs; nothing calls it yet.</summary>
public class LicenseService : ILicenseService
{
}
