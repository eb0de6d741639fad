using CommunityToolkit.Mvvm.ComponentModel;

namespace IxriZo.Desktop.ViewModels;

public class StartupManagerViewModel : ObservableObject
{
}
