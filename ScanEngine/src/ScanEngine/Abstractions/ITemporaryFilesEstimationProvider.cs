/*
 * Scan check that can also return the measured temporary file sizes.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface ITemporaryFilesEstimationProvider : IScanProvider
{
    Task<TemporaryFilesReportModel> GetReportAsync(CancellationToken cancellationToken = default);
}
