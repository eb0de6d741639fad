/*
 * Scan check that can also list the startup entries it finds.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface IStartupApplicationsProvider : IScanProvider
{
    Task<IReadOnlyList<StartupItemModel>> GetStartupItemsAsync(CancellationToken cancellationToken = default);
}
