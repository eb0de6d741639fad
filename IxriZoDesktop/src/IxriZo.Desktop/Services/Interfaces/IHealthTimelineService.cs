/*
 * Supplies the timeline entries HealthTimelineViewModel shows, each stamped in UTC.
 */
using IxriZo.Desktop.Models;

namespace IxriZo.Desktop.Services.Interfaces;

public interface IHealthTimelineService
{
    Task<IReadOnlyList<HealthTimelineEntry>> GetTimelineAsync(CancellationToken cancellationToken = default);
}
