using Microsoft.Extensions.Logging;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Engine;

/// <summary>
/// Runs every registered scan provider in registration order, scores the results and keeps
/// the report in the scan history. A provider that fails is reported as an error result so
/// the rest of the scan still runs.
/// </summary>
public class ScanEngineService : IScanEngine
{
    private readonly IEnumerable<IScanProvider> _providers;
    private readonly IHealthScoreCalculator _healthScoreCalculator;
    private readonly IScanHistoryStore _scanHistoryStore;
    private readonly ILogger<ScanEngineService> _logger;

    public ScanEngineService(
        IEnumerable<IScanProvider> providers,
        IHealthScoreCalculator healthScoreCalculator,
        IScanHistoryStore scanHistoryStore,
        ILogger<ScanEngineService> logger)
    {
        _providers = providers;
        _healthScoreCalculator = healthScoreCalculator;
        _scanHistoryStore = scanHistoryStore;
        _logger = logger;
    }

    public async Task<ScanReport> RunScanAsync(CancellationToken cancellationToken = default)
    {
        var results = new List<ScanResult>();

        // Providers run one at a time, so results keep the registration order.
        foreach (var provider in _providers)
        {
            // Cancellation is checked between providers, before each one starts.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Providers read the registry, WMI and the disk synchronously; keep that off the caller's thread.
                results.Add(await Task.Run(() => provider.RunAsync(cancellationToken), cancellationToken));
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // The filter lets a cancellation the caller asked for propagate. Any other
                // exception, including an OperationCanceledException raised without such a
                // request, becomes an error result.
                _logger.LogWarning(ex, "Scan provider {ProviderId} failed.", provider.Id);
                results.Add(new ScanResult
                {
                    ProviderId = provider.Id,
                    DisplayName = provider.DisplayName,
                    Status = ScanStatus.Error,
                    Summary = $"The check could not be completed: {ex.Message}"
                });
            }
        }

        // Error results cost nothing in the shown calculator, so a scan where every check failed
        // scores 100.
        var report = new ScanReport
        {
            CompletedAtUtc = DateTime.UtcNow,
            HealthScore = _healthScoreCalculator.Calculate(results),
            Results = results
        };

        // Saved before returning. If cancellation stops the save, it throws and the caller gets no
        // report.
        await _scanHistoryStore.AddAsync(report, cancellationToken);
        return report;
    }
}
