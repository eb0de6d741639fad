/*
 * One event on the health timeline; HealthTimelineViewModel converts TimestampUtc to local time
 * for display.
 */
namespace IxriZo.Desktop.Models;

public class HealthTimelineEntry
{
    public DateTime TimestampUtc { get; init; }

    public HealthTimelineEntryKind Kind { get; init; }

    public required string Title { get; init; }

    public required string Detail { get; init; }

    public bool IsSevere { get; init; }
}
