/*
 * Lists installed programs and starts the uninstaller for one that InstalledAppsViewModel passes
 * back.
 */
using IxriZo.Desktop.Models;

namespace IxriZo.Desktop.Services.Interfaces;

public interface IInstalledAppsService
{
    Task<IReadOnlyList<InstalledAppInfo>> GetInstalledAppsAsync(CancellationToken cancellationToken = default);

    void LaunchUninstaller(InstalledAppInfo app);
}
