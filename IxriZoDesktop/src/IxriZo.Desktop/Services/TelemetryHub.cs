/*
 * Polls system metrics every two seconds on a WPF dispatcher timer and publishes them as bindable
 * properties plus rolling histories. Each poll reads a metrics snapshot, the drive list, the
 * startup items and the security checks in turn. It then combines CPU, RAM, fullest-drive usage,
 * the enabled startup count and the Defender status into a 0–100 score with a text label. An
 * interlocked flag stops polls from overlapping, and Dispose stops the timer and blocks later
 * polls.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using IxriZo.Desktop.Services.Interfaces;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.Desktop.Services;

public partial class TelemetryHub : ObservableObject, ITelemetryHub, IDisposable
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    /// <summary>
    /// At one sample per two-second poll, 30 points keep roughly the last minute in each history.
    /// </summary>
    private const int MaxHistoryPoints = 30;

    private readonly ISystemMetricsService _metricsService;
    private readonly IDiskSpaceAnalysisProvider _diskSpaceAnalysisProvider;
    private readonly IStartupManagerService _startupManagerService;
    private readonly ISecurityStatusService _securityStatusService;
    private readonly ILogger<TelemetryHub> _logger;
    private readonly DispatcherTimer _timer;

    private bool _disposed;
    /// <summary>
    /// Set to 1 while a poll runs and 0 otherwise, swapped atomically in PollAsync. A tick that
    /// fires while the previous poll is still awaiting a service is skipped, not run alongside it.
    /// </summary>
    private int _polling;

    [ObservableProperty] private double cpuUsagePercent;
    [ObservableProperty] private double ramUsagePercent;
    [ObservableProperty] private double ramUsedGb;
    [ObservableProperty] private double ramTotalGb;
    [ObservableProperty] private double storageUsagePercent;
    /// <summary>
    /// These defaults show until the first poll that gets as far as the score replaces them.
    /// </summary>
    [ObservableProperty] private int performanceScore = 100;
    [ObservableProperty] private string performanceScoreLabel = "—";

    public ObservableCollection<double> CpuHistory { get; } = new();
    public ObservableCollection<double> RamHistory { get; } = new();
    public ObservableCollection<double> StorageHistory { get; } = new();
    public ObservableCollection<double> PerformanceScoreHistory { get; } = new();

    public TelemetryHub(
        ISystemMetricsService metricsService,
        IDiskSpaceAnalysisProvider diskSpaceAnalysisProvider,
        IStartupManagerService startupManagerService,
        ISecurityStatusService securityStatusService,
        ILogger<TelemetryHub> logger)
    {
        _metricsService = metricsService;
        _diskSpaceAnalysisProvider = diskSpaceAnalysisProvider;
        _startupManagerService = startupManagerService;
        _securityStatusService = securityStatusService;
        _logger = logger;

        _timer = new DispatcherTimer { Interval = PollInterval };
        // The handler runs as an async void lambda. PollAsync catches exceptions from its service
        // calls, so those do not escape onto the dispatcher.
        _timer.Tick += async (_, _) => await PollAsync();
        // Begin polling immediately instead of waiting for the first timer tick.
        _ = PollAsync();
        _timer.Start();
    }

    private async Task PollAsync()
    {
        // Exchange returns the old value, so 1 means another poll holds the flag. Returning here
        // leaves the flag alone for that poll's finally block to reset.
        if (_disposed || Interlocked.Exchange(ref _polling, 1) == 1)
        {
            return;
        }

        try
        {
            var snapshot = await _metricsService.GetSnapshotAsync();
            CpuUsagePercent = snapshot.CpuUsagePercent;
            RamUsagePercent = snapshot.RamUsagePercent;
            RamUsedGb = snapshot.RamUsedGb;
            RamTotalGb = snapshot.RamTotalGb;
            AppendCapped(CpuHistory, snapshot.CpuUsagePercent);
            AppendCapped(RamHistory, snapshot.RamUsagePercent);

            var drives = await _diskSpaceAnalysisProvider.GetDrivesAsync();
            // With no drives, StorageUsagePercent keeps its previous value (0 before any drive is
            // seen), and that value still feeds the score below.
            if (drives.Count > 0)
            {
                // The fullest drive decides storage usage: drives at 40% and 92% give 92.
                StorageUsagePercent = drives.Max(d => d.UsedPercent);
                AppendCapped(StorageHistory, StorageUsagePercent);
            }

            var startupItems = await _startupManagerService.GetItemsAsync();
            var enabledStartupCount = startupItems.Count(i => i.IsEnabled);

            var securityChecks = await _securityStatusService.GetChecksAsync();
            var defenderStatus = securityChecks.FirstOrDefault(c => c.Name == "Windows Defender")?.Status;
            // Only a found check with Healthy, Warning or Critical status decides. A missing check
            // or any other status gives null, which carries no penalty.
            bool? realTimeOn = defenderStatus switch
            {
                ScanStatus.Healthy => true,
                ScanStatus.Warning => false,
                ScanStatus.Critical => false,
                _ => null
            };

            PerformanceScore = CalculatePerformanceScore(
                CpuUsagePercent, RamUsagePercent, StorageUsagePercent, enabledStartupCount, realTimeOn);
            PerformanceScoreLabel = PerformanceScore switch
            {
                >= 85 => "Excellent",
                >= 70 => "Good",
                >= 50 => "Fair",
                _ => "Needs attention"
            };
            AppendCapped(PerformanceScoreHistory, PerformanceScore);
        }
        catch (Exception ex)
        {
            // A failure ends the rest of the poll. Properties already set keep their new values,
            // and the later ones keep their old values.
            _logger.LogWarning(ex, "Could not poll shared telemetry.");
        }
        finally
        {
            Interlocked.Exchange(ref _polling, 0);
        }
    }

    /// <summary>
    /// Starts at 100 and subtracts capped penalties that begin above 50% CPU, 60% RAM and 80%
    /// storage. It also takes 1.5 per enabled startup item, up to 15, and 10 when protection is
    /// known to be off. Example: CPU 70, RAM 80, storage 90, six items and protection off give
    /// 100-10-12.5-10-9-10 = 48.5. Math.Round's default half-to-even rule turns that into 48,
    /// labelled Needs attention.
    /// </summary>
    internal static int CalculatePerformanceScore(
        double cpuPercent,
        double ramPercent,
        double storagePercent,
        int enabledStartupCount,
        bool? realTimeProtectionOn)
    {
        double cpuPenalty = Math.Clamp((cpuPercent - 50) * 0.5, 0, 25);
        double ramPenalty = Math.Clamp((ramPercent - 60) * 0.625, 0, 25);
        double storagePenalty = Math.Clamp((storagePercent - 80) * 1.0, 0, 20);
        double startupPenalty = Math.Clamp(enabledStartupCount * 1.5, 0, 15);
        double defenderPenalty = realTimeProtectionOn == false ? 10 : 0;

        return (int)Math.Round(Math.Clamp(100 - cpuPenalty - ramPenalty - storagePenalty - startupPenalty - defenderPenalty, 0, 100));
    }

    private static void AppendCapped(ObservableCollection<double> history, double value)
    {
        history.Add(value);
        // Drops the oldest entries from the front until at most MaxHistoryPoints remain. Each
        // removal raises a collection change for bound views.
        while (history.Count > MaxHistoryPoints)
        {
            history.RemoveAt(0);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Stops future ticks only. A poll already awaiting a service is not cancelled and can
        // still finish and update the properties.
        _timer.Stop();
        _disposed = true;
    }
}
