/*
 * Sums the sizes of files under two temporary folders and reports the total as a scan result. The
 * public constructor resolves the user temp path and %WINDIR%\Temp once, while the internal one
 * accepts any two paths; either way, the folders stay fixed for the life of the instance.
 * GetReportAsync runs the estimate on a thread-pool thread, and RunAsync runs it on the caller's
 * thread. Both go through EstimateReport, which sizes the user folder first and then the Windows
 * folder. Unreadable files and folders lower the estimate instead of failing the scan.
 */
using Microsoft.Extensions.Logging;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.IO;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Providers;

/// <summary>
/// Estimates reclaimable space in the temporary-file locations engines conventionally wipe:
/// the per-user temp folder and the shared Windows temp folder. This is a size estimate only —
/// no cleanup logic lives here.
/// </summary>
public class TemporaryFilesEstimationProvider : ITemporaryFilesEstimationProvider
{
    /// <summary>
    /// The comparison is inclusive: a TotalGb of exactly 1.0 already gives Warning.
    /// </summary>
    private const double WarningThresholdGb = 1.0;

    private readonly ILogger<TemporaryFilesEstimationProvider> _logger;
    private readonly string _userTemp;
    private readonly string _windowsTemp;

    public string Id => "temporary-files-estimation";
    public string DisplayName => "Temporary Files";

    public TemporaryFilesEstimationProvider(ILogger<TemporaryFilesEstimationProvider> logger)
        : this(logger, Path.GetTempPath(), Environment.ExpandEnvironmentVariables(@"%WINDIR%\Temp"))
    {
    }

    /// <summary>
    /// Takes the two folder paths directly instead of reading them from the environment. They are
    /// stored without checks, and a path that does not exist simply sizes to zero.
    /// </summary>
    internal TemporaryFilesEstimationProvider(ILogger<TemporaryFilesEstimationProvider> logger,
        string userTemp, string windowsTemp)
    {
        _logger = logger;
        _userTemp = userTemp;
        _windowsTemp = windowsTemp;
    }

    public Task<TemporaryFilesReportModel> GetReportAsync(CancellationToken cancellationToken = default)
    {
        // Task.Run keeps the file walk off the caller's thread. If the token is already cancelled
        // before the task starts, the task ends cancelled without running.
        return Task.Run(() => EstimateReport(cancellationToken), cancellationToken);
    }

    public Task<ScanResult> RunAsync(CancellationToken cancellationToken = default)
    {
        // Unlike GetReportAsync, this walks both folders synchronously and only then returns a
        // completed task.
        var report = EstimateReport(cancellationToken);

        var details = new Dictionary<string, string>
        {
            ["User temp folder"] = $"{report.UserTempBytes / 1024.0 / 1024.0:0.#} MB",
            ["Windows temp folder"] = $"{report.WindowsTempBytes / 1024.0 / 1024.0:0.#} MB",
        };
        var totalGb = report.TotalGb;
        var status = totalGb >= WarningThresholdGb ? ScanStatus.Warning : ScanStatus.Healthy;

        return Task.FromResult(new ScanResult
        {
            ProviderId = Id,
            DisplayName = DisplayName,
            Status = status,
            Summary = $"About {totalGb:0.##} GB of temporary files could be reclaimed.",
            Details = details
        });
    }

    private TemporaryFilesReportModel EstimateReport(CancellationToken cancellationToken)
    {
        return new TemporaryFilesReportModel
        {
            UserTempBytes = EstimateFolderSize(_userTemp, cancellationToken),
            WindowsTempBytes = EstimateFolderSize(_windowsTemp, cancellationToken),
        };
    }

    private long EstimateFolderSize(string path, CancellationToken cancellationToken)
    {
        long total = 0;
        // A missing folder counts as zero and is not logged.
        if (!Directory.Exists(path))
        {
            return total;
        }

        try
        {
            // The cancellation token is passed to the file enumeration, so cancellation during the
            // walk is handled there.
            foreach (var file in SafeFileTree.Files(path, null, cancellationToken, null))
            {
                try
                {
                    // If a file's length cannot be read, for example because the file was deleted
                    // after it was listed, the file is skipped silently and adds nothing.
                    total += file.Length;
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
                {
                }
            }
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // An access or I/O error thrown by the enumeration ends the walk of this folder. The
            // bytes counted so far are kept and returned. Other exception types, cancellation
            // included, are not caught here and propagate.
            _logger.LogWarning(ex, "Could not fully enumerate temporary folder {Path}; the estimate may be low.", path);
        }

        return total;
    }
}
