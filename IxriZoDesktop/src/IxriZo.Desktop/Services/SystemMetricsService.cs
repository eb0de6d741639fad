/*
 * Takes a one-off reading of CPU load and physical memory through WMI, on a thread-pool thread.
 * Each query catches its own failures, so a missing reading appears as HasCpuReading or
 * HasMemoryReading being false, with its values at 0, and no exception is thrown.
 */
using System.Management;

using Microsoft.Extensions.Logging;

using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

public class SystemMetricsService : ISystemMetricsService
{
    private readonly ILogger<SystemMetricsService> _logger;

    public SystemMetricsService(ILogger<SystemMetricsService> logger)
    {
        _logger = logger;
    }

    public Task<SystemMetricsSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // The token only prevents the work if it is cancelled before Collect starts; the WMI
        // queries themselves are not cancellable.
        return Task.Run(Collect, cancellationToken);
    }

    private SystemMetricsSnapshot Collect()
    {
        var cpuUsage = QueryCpuLoadPercent();
        var (usedGb, totalGb) = QueryMemoryGb();

        // Guards the division: a failed memory query returns (0, 0), giving 0 instead of NaN. For
        // example, 12 of 16 GB used gives 75.
        var ramUsage = totalGb > 0 ? usedGb / totalGb * 100.0 : 0;

        return new SystemMetricsSnapshot
        {
            CpuUsagePercent = cpuUsage ?? 0,
            HasCpuReading = cpuUsage is not null,
            HasMemoryReading = totalGb > 0,
            RamUsedGb = usedGb,
            RamTotalGb = totalGb,
            RamUsagePercent = ramUsage
        };
    }

    private double? QueryCpuLoadPercent()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT LoadPercentage FROM Win32_Processor");
            var loads = new List<double>();

            foreach (ManagementObject mo in searcher.Get())
            {
                if (mo["LoadPercentage"] is not null)
                {
                    loads.Add(Convert.ToDouble(mo["LoadPercentage"]));
                }
            }

            // WMI returns one row per processor, so multi-socket machines get the mean, e.g. loads
            // 30 and 50 give 40; no rows or only null values give null.
            return loads.Count > 0 ? loads.Average() : null;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not query CPU load via WMI.");
            return null;
        }
    }

    private (double usedGb, double totalGb) QueryMemoryGb()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT FreePhysicalMemory, TotalVisibleMemorySize FROM Win32_OperatingSystem");

            foreach (ManagementObject mo in searcher.Get())
            {
                // Both values are reported in KiB.
                var freeKb = Convert.ToDouble(mo["FreePhysicalMemory"]);
                var totalKb = Convert.ToDouble(mo["TotalVisibleMemorySize"]);

                // Dividing KiB by 1024 twice gives GiB, e.g. 16,777,216 KiB is 16.0; only the
                // first row is used, and no rows falls through to (0, 0).
                var totalGb = totalKb / 1024.0 / 1024.0;
                var usedGb = (totalKb - freeKb) / 1024.0 / 1024.0;

                return (usedGb, totalGb);
            }
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not query memory usage via WMI.");
        }

        return (0, 0);
    }
}
