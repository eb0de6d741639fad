/*
 * Persists scan reports as one JSON array in a single file. Reads treat a missing, unreadable or
 * malformed file as an empty list. Each add reads the whole list, appends the report and rewrites
 * the file, so reports stay in the order added.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.History;

/// <summary>
/// Keeps completed scans in scan-history.json under the app's local data folder.
/// </summary>
public class ScanHistoryStore : IScanHistoryStore
{
    private readonly string _filePath;
    private readonly ILogger<ScanHistoryStore> _logger;

    /// <summary>
    /// Uses a folder under the user's local application data.
    /// </summary>
    public ScanHistoryStore(ILogger<ScanHistoryStore> logger)
        : this(logger, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Wise Cleaner"))
    {
    }

    /// <summary>
    /// Takes any folder, which lets tests keep history in a temporary directory; the folder is
    /// created here so later writes find it.
    /// </summary>
    internal ScanHistoryStore(ILogger<ScanHistoryStore> logger, string directory)
    {
        _logger = logger;

        Directory.CreateDirectory(directory);
        _filePath = Path.Combine(directory, "scan-history.json");
    }

    public async Task<IReadOnlyList<ScanReport>> GetHistoryAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (!File.Exists(_filePath))
            {
                return new List<ScanReport>();
            }

            await using var stream = File.OpenRead(_filePath);
            // A file holding JSON null deserializes to null, which also reads as an empty list.
            return await JsonSerializer.DeserializeAsync<List<ScanReport>>(stream, cancellationToken: cancellationToken)
                   ?? new List<ScanReport>();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            _logger.LogWarning(exception, "Could not read the scan history; it will start empty.");
            return new List<ScanReport>();
        }
    }

    public async Task AddAsync(ScanReport report, CancellationToken cancellationToken = default)
    {
        // If the existing file cannot be read, the history starts over, and the rewrite keeps only
        // this report.
        var history = (await GetHistoryAsync(cancellationToken)).Append(report).ToList();

        await using var stream = File.Create(_filePath);
        await JsonSerializer.SerializeAsync(stream, history, cancellationToken: cancellationToken);
    }
}
