/*
 * Runs a whole scan and returns the finished report.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface IScanEngine
{
    Task<ScanReport> RunScanAsync(CancellationToken cancellationToken = default);
}
