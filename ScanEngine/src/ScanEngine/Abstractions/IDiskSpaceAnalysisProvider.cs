/*
 * Scan check that can also return the list of drives directly.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface IDiskSpaceAnalysisProvider : IScanProvider
{
    Task<IReadOnlyList<DriveInfoModel>> GetDrivesAsync(CancellationToken cancellationToken = default);
}
