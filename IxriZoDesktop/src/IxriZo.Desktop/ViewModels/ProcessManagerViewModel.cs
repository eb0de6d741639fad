using CommunityToolkit.Mvvm.ComponentModel;

namespace IxriZo.Desktop.ViewModels;

/// <summary>Registered in App.xaml.cs; no page shows it yet.</summary>
public class ProcessManagerViewModel : ObservableObject
{
}
