/*
 * Gathers auto-start entries into one list of StartupItemModel and reports them as a scan result.
 * CollectStartupItems appends to a single shared list in a fixed order: the three Run registry
 * keys first, then the per-user and all-users Startup folders. A program listed in several places
 * therefore appears once per place. Each reader logs and swallows its own failures, so a missing
 * or unreadable source adds nothing and the scan still completes. RunAsync raises Warning only
 * above the item threshold.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Providers;

/// <summary>
/// Enumerates applications that launch automatically, from the Run registry keys
/// (current user + all users, 32-bit and 64-bit) and the Startup folders. Task
/// Scheduler tasks are not included.
/// </summary>
public class StartupApplicationsProvider : IStartupApplicationsProvider
{
    /// <summary>
    /// The comparison is strictly greater than: 15 items is still Healthy, and 16 gives Warning.
    /// </summary>
    private const int ManyStartupItemsThreshold = 15;

    private readonly ILogger<StartupApplicationsProvider> _logger;

    public string Id => "startup-applications";
    public string DisplayName => "Startup Applications";

    public StartupApplicationsProvider(ILogger<StartupApplicationsProvider> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Synchronous: it returns an already-completed task and ignores the token.
    /// </summary>
    public Task<IReadOnlyList<StartupItemModel>> GetStartupItemsAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<StartupItemModel>>(CollectStartupItems());
    }

    public Task<ScanResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var items = CollectStartupItems();
        var status = items.Count > ManyStartupItemsThreshold ? ScanStatus.Warning : ScanStatus.Healthy;
        var summary = items.Count switch
        {
            0 => "No startup applications found.",
            1 => "1 application starts with Windows.",
            _ => $"{items.Count} applications start with Windows.",
        };

        // Details are one line per item. Keys are disambiguated with the list index because
        // the same program can appear under several sources and Dictionary rejects duplicate keys.
        var details = new Dictionary<string, string>
        {
            ["Count"] = items.Count.ToString(),
        };
        // Numbering starts at 1 and follows collection order, so registry entries come before
        // Startup-folder entries. Every item key starts with a number and a dot, so none can
        // overwrite the "Count" key.
        foreach (var (item, index) in items.Select((item, index) => (item, index)))
        {
            details[$"{index + 1}. {item.Name}"] = item.Source + ": " + item.Command;
        }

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
    /// Enumerates startup items without running the scan summary or status logic.
    /// </summary>
    public List<StartupItemModel> CollectStartupItems()
    {
        var items = new List<StartupItemModel>();

        // Registry paths are case-insensitive, so the different casing of Software and SOFTWARE
        // across these calls has no effect.
        ReadRunKey(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Run", "Current user (Run)", items);
        ReadRunKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "All users (Run)", items);
        // On 64-bit Windows, WOW6432Node holds the 32-bit registry view, and reading it here lists
        // those entries alongside the others.
        ReadRunKey(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run",
            "All users, 32-bit (Run)", items);

        // When the special folder is unavailable, the path comes back empty, and the
        // Directory.Exists check in ReadStartupFolder skips it.
        ReadStartupFolder(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Current user (Startup folder)", items);
        ReadStartupFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "All users (Startup folder)", items);

        return items;
    }

    private void ReadRunKey(RegistryKey hive, string subKeyPath, string source, List<StartupItemModel> items)
    {
        try
        {
            using var key = hive.OpenSubKey(subKeyPath, writable: false);
            // A missing key yields null. This is a normal case, for example when a path does not
            // exist on this system, and it is not logged.
            if (key is null)
            {
                return;
            }

            foreach (var valueName in key.GetValueNames())
            {
                try
                {
                    // Values that are not strings become an empty Command instead of being
                    // dropped. GetValue returns expandable string values with environment
                    // variables already expanded.
                    var command = key.GetValue(valueName) as string ?? "";
                    items.Add(new StartupItemModel
                    {
                        Name = valueName,
                        Command = command,
                        Source = source,
                    });
                }
                catch (Exception ex)
                {
                    // A failure on one value is logged and skipped, so the remaining values of the
                    // key are still read.
                    _logger.LogWarning(ex, "Could not read startup value {ValueName} from {Source}.", valueName, source);
                }
            }
        }
        catch (Exception ex)
        {
            // The outer catch covers failures while opening the key or listing its value names. In
            // that case this source contributes no items.
            _logger.LogWarning(ex, "Could not open startup registry key {SubKeyPath}.", subKeyPath);
        }
    }

    private void ReadStartupFolder(string folderPath, string source, List<StartupItemModel> items)
    {
        try
        {
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            // Only files directly inside the folder are listed; subfolders are not searched. An
            // enumeration failure stops the folder partway, but items already added are kept.
            foreach (var file in Directory.EnumerateFiles(folderPath))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                // Any file whose base name is "desktop", whatever its extension or letter case, is
                // skipped. This excludes the folder's desktop.ini settings file.
                if (string.Equals(name, "desktop", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The file's full path serves as the Command, because a folder entry carries no
                // separate command line.
                items.Add(new StartupItemModel
                {
                    Name = name,
                    Command = file,
                    Source = source,
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not read startup folder {FolderPath}.", folderPath);
        }
    }
}
