/*
 * Reads the list of stored scan reports and appends a new one.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface IScanHistoryStore
{
    Task<IReadOnlyList<ScanReport>> GetHistoryAsync(CancellationToken cancellationToken = default);

    Task AddAsync(ScanReport report, CancellationToken cancellationToken = default);
}
