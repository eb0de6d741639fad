/*
 * Lists ready fixed drives through DriveInfo and turns them into a scan result. GetDrivesAsync and
 * RunAsync each call CollectDrives afresh, so every call re-reads the drives and the instance
 * keeps no state besides its logger. RunAsync grades the result by the drive with the highest
 * UsedPercent against two thresholds, and shows total free space in the summary only when that
 * grade is Healthy.
 */
using Microsoft.Extensions.Logging;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Providers;

/// <summary>
/// Reports drive capacity and free space. Warning/critical status is decided from the
/// fullest drive's usage so a near-full reserved drive is not masked by the largest one.
/// </summary>
public class DiskSpaceAnalysisProvider : IDiskSpaceAnalysisProvider
{
    /// <summary>
    /// Both thresholds are inclusive: a drive at exactly 75.0% used is Warning, and one at exactly
    /// 90.0% is Critical.
    /// </summary>
    private const double WarningUsedPercent = 75.0;
    private const double CriticalUsedPercent = 90.0;

    private readonly ILogger<DiskSpaceAnalysisProvider> _logger;

    public string Id => "disk-space-analysis";
    public string DisplayName => "Disk Space Analysis";

    public DiskSpaceAnalysisProvider(ILogger<DiskSpaceAnalysisProvider> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously and wraps the list in a completed task; the cancellation token is not
    /// consulted.
    /// </summary>
    public Task<IReadOnlyList<DriveInfoModel>> GetDrivesAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<DriveInfoModel>>(CollectDrives());
    }

    public Task<ScanResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var drives = CollectDrives();
        // An empty list means every drive was skipped or failed to read. Returning Error here also
        // keeps First() below from throwing on an empty sequence.
        if (drives.Count == 0)
        {
            return Task.FromResult(new ScanResult
            {
                ProviderId = Id,
                DisplayName = DisplayName,
                Status = ScanStatus.Error,
                Summary = "No fixed drives could be read."
            });
        }

        // If several drives tie on UsedPercent, the first in enumeration order is kept, because
        // OrderByDescending is a stable sort.
        var fullest = drives.OrderByDescending(d => d.UsedPercent).First();
        var status = fullest.UsedPercent >= CriticalUsedPercent ? ScanStatus.Critical
            : fullest.UsedPercent >= WarningUsedPercent ? ScanStatus.Warning
            : ScanStatus.Healthy;

        // Bytes are summed before converting, so 50 GiB plus 25.5 GiB free prints as "75.5 GB free
        // across 2 drive(s).".
        var totalFreeGb = drives.Sum(d => d.FreeSpaceBytes) / 1024.0 / 1024.0 / 1024.0;
        var summary = status == ScanStatus.Healthy
            ? $"{totalFreeGb:0.#} GB free across {drives.Count} drive(s)."
            : $"{fullest.Name} is {fullest.UsedPercent:0}% full ({FormatGb(fullest.FreeSpaceBytes)} GB free).";

        // Each drive name becomes one key. Values use one-decimal GiB figures, e.g. "120.5 GB free
        // of 476.3 GB (75% used)".
        var details = drives.ToDictionary(
            d => d.Name,
            d => $"{FormatGb(d.FreeSpaceBytes)} GB free of {FormatGb(d.TotalSizeBytes)} GB ({d.UsedPercent:0}% used)");

        return Task.FromResult(new ScanResult
        {
            ProviderId = Id,
            DisplayName = DisplayName,
            Status = status,
            Summary = summary,
            Details = details
        });
    }

    /// <summary>
    /// Divides by 1024 three times, giving binary GiB labelled "GB", and rounds to one decimal:
    /// 1,610,612,736 bytes gives 1.5.
    /// </summary>
    private static double FormatGb(long bytes) => Math.Round(bytes / 1024.0 / 1024.0 / 1024.0, 1);

    private List<DriveInfoModel> CollectDrives()
    {
        var drives = new List<DriveInfoModel>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                // IsReady is checked before the size and format properties are read. The
                // surrounding try logs any drive that throws partway through and skips it, so one
                // bad drive does not drop the rest.
                if (drive.DriveType != DriveType.Fixed || !drive.IsReady)
                {
                    continue;
                }

                drives.Add(new DriveInfoModel
                {
                    Name = drive.Name,
                    DriveFormat = drive.DriveFormat,
                    TotalSizeBytes = drive.TotalSize,
                    FreeSpaceBytes = drive.AvailableFreeSpace,
                });
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read drive information for {Drive}.", drive.Name);
            }
        }

        return drives;
    }
}
