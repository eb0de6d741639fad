/*
 * Turns a scan's list of results into one health score.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface IHealthScoreCalculator
{
    int Calculate(IReadOnlyList<ScanResult> results);
}
