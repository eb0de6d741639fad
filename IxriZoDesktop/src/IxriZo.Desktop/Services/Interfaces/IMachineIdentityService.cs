/*
 * Supplies the app version string that SettingsViewModel shows.
 */
namespace IxriZo.Desktop.Services.Interfaces;

public interface IMachineIdentityService
{
    string GetAppVersion();
}
