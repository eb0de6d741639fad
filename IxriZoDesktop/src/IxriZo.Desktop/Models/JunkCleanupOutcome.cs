/*
 * Counts and bytes from one delete run; DuplicateFinderViewModel reports deleted, failed and freed
 * bytes from it.
 */
namespace IxriZo.Desktop.Models;

public class JunkCleanupOutcome
{
    public int DeletedCount { get; init; }

    public int SkippedLockedCount { get; init; }

    public int FailedCount { get; init; }

    public long RecoveredBytes { get; init; }

    public TimeSpan Duration { get; init; }
}
