using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Engine;

/// <summary>
/// Starts from 100 and takes 10 points for each warning and 25 for each critical finding.
/// Info, healthy and error results cost nothing.
/// </summary>
public class HealthScoreCalculator : IHealthScoreCalculator
{
    private const int WarningPenalty = 10;
    private const int CriticalPenalty = 25;

    public int Calculate(IReadOnlyList<ScanResult> results)
    {
        // Two warnings and one critical cost 45, for a score of 55.
        var penalty = results.Sum(result => result.Status switch
        {
            ScanStatus.Warning => WarningPenalty,
            ScanStatus.Critical => CriticalPenalty,
            _ => 0
        });

        // Five critical findings cost 125, which is clamped to 0.
        return Math.Clamp(100 - penalty, 0, 100);
    }
}
