/*
 * Shows the app version, read once at construction, and turns an update check into a single
 * message line.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly IUpdateService _updateService;

    [ObservableProperty] private string? updateMessage;

    public SettingsViewModel(IUpdateService updateService, IMachineIdentityService machineIdentityService)
    {
        _updateService = updateService;
        AppVersion = machineIdentityService.GetAppVersion();
    }

    public string AppVersion { get; }

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        var result = await _updateService.CheckForUpdatesAsync();
        // A failure shows ErrorMessage, which may be null and then blanks the line; an available
        // update names its version and download URL; anything else reports up to date.
        UpdateMessage = !result.Success ? result.ErrorMessage
            : result.IsUpdateAvailable ? $"Wise Cleaner {result.LatestVersion} is available. Download it from {result.DownloadUrl}"
            : "Wise Cleaner is up to date.";
    }
}
