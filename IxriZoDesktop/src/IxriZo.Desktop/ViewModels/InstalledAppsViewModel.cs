/*
 * Lists installed programs, loaded once at construction, and hands a chosen one to the service to
 * start its uninstaller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

public partial class InstalledAppsViewModel : ObservableObject
{
    private readonly IInstalledAppsService _installedAppsService;

    [ObservableProperty] private IReadOnlyList<InstalledAppInfo> apps = [];

    public InstalledAppsViewModel(IInstalledAppsService installedAppsService)
    {
        _installedAppsService = installedAppsService;
        // Not awaited: Apps stays empty until the service returns, and nothing here reloads it
        // after an uninstall.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        Apps = await _installedAppsService.GetInstalledAppsAsync();
    }

    [RelayCommand]
    private void Uninstall(InstalledAppInfo app)
    {
        _installedAppsService.LaunchUninstaller(app);
    }
}
