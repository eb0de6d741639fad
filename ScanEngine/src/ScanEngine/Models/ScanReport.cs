/*
 * One finished scan: when it completed, its score and every check's result.
 */
namespace IxriZo.ScanEngine.Models;

public class ScanReport
{
    public required DateTime CompletedAtUtc { get; init; }

    public required int HealthScore { get; init; }

    public required IReadOnlyList<ScanResult> Results { get; init; }
}
