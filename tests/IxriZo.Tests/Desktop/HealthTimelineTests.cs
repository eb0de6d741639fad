/*
 * Stores two scored reports in a temporary history and checks the timeline built from them: scan
 * entries come newest first, are titled with the score and are marked severe only below 60.
 */
using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services;
using IxriZo.ScanEngine.History;
using IxriZo.ScanEngine.Models;

namespace IxriZo.Tests.Desktop;

public class HealthTimelineTests
{
    [Fact]
    public async Task Timeline_ShowsStoredScansNewestFirst_MarkingScoresUnderSixty()
    {
        using var temp = new TempDirectory();
        var history = new ScanHistoryStore(NullLogger<ScanHistoryStore>.Instance, temp.Path);
        var result = new ScanResult { ProviderId = "disk", DisplayName = "Disk", Status = ScanStatus.Critical, Summary = "" };
        // Scores 60 and 59 sit on either side of the threshold: 60 must not be severe, 59 must.
        await history.AddAsync(new ScanReport { CompletedAtUtc = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc), HealthScore = 60, Results = [result] });
        await history.AddAsync(new ScanReport { CompletedAtUtc = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc), HealthScore = 59, Results = [result] });

        var timeline = await new HealthTimelineService(history, NullLogger<HealthTimelineService>.Instance).GetTimelineAsync();

        // Only scan entries are compared, leaving out any other kinds the timeline contains.
        var scans = timeline.Where(entry => entry.Kind == HealthTimelineEntryKind.Scan).ToList();
        Assert.Equal(["Health score: 59", "Health score: 60"], scans.Select(entry => entry.Title));
        Assert.Equal([true, false], scans.Select(entry => entry.IsSevere));
        Assert.Equal(new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc), scans[0].TimestampUtc);
    }
}
