/*
 * Lists programs that start with Windows and lets the user switch them off and back on. It keeps a
 * JSON list of what it has disabled, plus a folder of moved-out Startup shortcuts. GetItemsAsync
 * merges the provider's active entries, all marked enabled, with the records from that list,
 * marked disabled, and sorts them by name. DisableAsync and EnableAsync run on the thread pool and
 * refuse all-users entries when the process is not elevated. They change the registry value or
 * move the file, and only then rewrite the list. Any exception becomes a failed
 * StartupToggleResult instead of propagating.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;
using IxriZo.ScanEngine.Abstractions;

namespace IxriZo.Desktop.Services;

/// <summary>
/// Disables a startup entry without deleting anything: registry-based entries just get
/// their value removed from the appropriate Run key (HKEY_CURRENT_USER or
/// HKEY_LOCAL_MACHINE), and Startup-folder shortcuts (user or all-users) just get moved out
/// of that folder, not deleted. A small backup file (the Command line, SourceKind, and for
/// folder shortcuts the original file path) lets EnableAsync restore the exact original
/// entry rather than guessing.
/// </summary>
public class StartupManagerService : IStartupManagerService
{
    /// <summary>
    /// A disabled startup entry as stored in the backup file (Json-serialized to disk).
    /// </summary>
    private class DisabledStartupRecord
    {
        /// <summary>
        /// Name together with SourceKind identifies a record: both toggles remove every record
        /// matching that pair, so disabling the same entry twice still leaves a single record.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// For Run entries this is the value data written back on enable; for folder entries it is
        /// the shortcut's original full path, where EnableAsync moves the stashed file back.
        /// </summary>
        public required string Command { get; init; }

        public required StartupSourceKind SourceKind { get; init; }
    }

    private readonly IStartupApplicationsProvider _startupApplicationsProvider;
    private readonly IAdminPrivilegeService _adminPrivilegeService;
    private readonly ILogger<StartupManagerService> _logger;
    /// <summary>
    /// JSON list of DisabledStartupRecord, read fresh by every operation and never cached in
    /// memory.
    /// </summary>
    private readonly string _backupFilePath;
    /// <summary>
    /// Holds Startup-folder files moved out on disable; it is created on the first folder disable,
    /// not in the constructor.
    /// </summary>
    private readonly string _backupShortcutsDirectory;

    /// <summary>
    /// Keeps its files in a fixed folder under local application data; the internal overload
    /// accepts any directory.
    /// </summary>
    public StartupManagerService(
        IStartupApplicationsProvider startupApplicationsProvider,
        IAdminPrivilegeService adminPrivilegeService,
        ILogger<StartupManagerService> logger)
        : this(startupApplicationsProvider, adminPrivilegeService, logger,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Wise Cleaner"))
    {
    }

    internal StartupManagerService(
        IStartupApplicationsProvider startupApplicationsProvider,
        IAdminPrivilegeService adminPrivilegeService,
        ILogger<StartupManagerService> logger,
        string localAppDataDir)
    {
        _startupApplicationsProvider = startupApplicationsProvider;
        _adminPrivilegeService = adminPrivilegeService;
        _logger = logger;

        Directory.CreateDirectory(localAppDataDir);
        _backupFilePath = Path.Combine(localAppDataDir, "disabled-startup-items.json");
        _backupShortcutsDirectory = Path.Combine(localAppDataDir, "DisabledStartupShortcuts");
    }

    public async Task<IReadOnlyList<ManagedStartupItem>> GetItemsAsync(CancellationToken cancellationToken = default)
    {
        // Whatever the provider reports is active right now, so every one of these entries is
        // marked enabled.
        var enabled = await _startupApplicationsProvider.GetStartupItemsAsync(cancellationToken);
        // Uses the lenient load: an unreadable backup file only hides disabled entries from this
        // list, while the toggles would report a failure instead.
        var disabledBackups = LoadBackups();

        var items = new List<ManagedStartupItem>();

        foreach (var item in enabled)
        {
            var sourceKind = SourceKindFromLabel(item.Source);
            items.Add(new ManagedStartupItem
            {
                Name = item.Name,
                Command = item.Command,
                SourceLabel = item.Source,
                SourceKind = sourceKind,
                IsEnabled = true,
                RequiresElevation = RequiresElevation(sourceKind)
            });
        }

        foreach (var disabled in disabledBackups)
        {
            items.Add(new ManagedStartupItem
            {
                Name = disabled.Name,
                Command = disabled.Command,
                SourceLabel = LabelFromSourceKind(disabled.SourceKind),
                SourceKind = disabled.SourceKind,
                IsEnabled = false,
                RequiresElevation = RequiresElevation(disabled.SourceKind)
            });
        }

        // Case-insensitive ordinal sort by name; OrderBy is stable, so an enabled and a disabled
        // entry with the same name keep the enabled one first.
        return items.OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public Task<StartupToggleResult> DisableAsync(ManagedStartupItem item, CancellationToken cancellationToken = default)
    {
        // The token is only observed before the work starts; once running, the registry and file
        // changes are not interrupted.
        return Task.Run(() =>
        {
            // Checked before anything is touched or recorded, so a refused all-users toggle leaves
            // registry, folders and backup file unchanged.
            if (RequiresElevation(item.SourceKind) && !_adminPrivilegeService.IsRunningAsAdministrator())
            {
                return new StartupToggleResult
                {
                    Succeeded = false,
                    Message = "This startup entry applies to all users and requires administrator privileges to change. Restart Wise Cleaner as an administrator and try again."
                };
            }

            try
            {
                // Loaded strictly before the entry is changed, so a corrupt backup file throws
                // into the catch below while the startup entry is still in place.
                var backups = LoadBackups(fallBackToEmpty: false);
                if (IsFolderKind(item.SourceKind))
                {
                    Directory.CreateDirectory(_backupShortcutsDirectory);

                    // item.Command is the full path to the original shortcut/file in the
                    // Startup folder; moving it stashes it away from Windows' view of the
                    // folder rather than deleting it.
                    var stashedPath = Path.Combine(_backupShortcutsDirectory, $"{item.SourceKind}-{Path.GetFileName(item.Command)}");
                    // The stash name carries the source kind, e.g. CurrentUserFolder-App.lnk, so
                    // same-named shortcuts from the user and all-users folders do not collide;
                    // overwrite replaces an older stash of the same entry.
                    File.Move(item.Command, stashedPath, overwrite: true);
                }
                else
                {
                    // Only registry kinds reach this branch; RegistryLocationFor throws for folder
                    // kinds.
                    var (root, subKeyPath) = RegistryLocationFor(item.SourceKind);
                    using var key = root.OpenSubKey(subKeyPath, writable: true);
                    // A missing Run key or value is not treated as an error, and the entry is
                    // still recorded as disabled.
                    key?.DeleteValue(item.Name, throwOnMissingValue: false);
                }

                // Dropping any earlier record for the same name and kind before adding keeps one
                // record per entry.
                backups.RemoveAll(b => b.Name == item.Name && b.SourceKind == item.SourceKind);
                backups.Add(new DisabledStartupRecord
                {
                    Name = item.Name,
                    Command = item.Command,
                    SourceKind = item.SourceKind
                });
                // Reached only after the registry or file change succeeded; an exception there
                // skips recording the entry.
                SaveBackups(backups);

                return new StartupToggleResult
                {
                    Succeeded = true,
                    Message = $"{item.Name} disabled. It will no longer start with Windows."
                };
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Could not disable startup item {Name}.", item.Name);
                return new StartupToggleResult
                {
                    Succeeded = false,
                    Message = $"Could not disable {item.Name}: {exception.Message}"
                };
            }
        }, cancellationToken);
    }

    public Task<StartupToggleResult> EnableAsync(ManagedStartupItem item, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            // Same gate as DisableAsync: all-users kinds need an elevated process before anything
            // is changed.
            if (RequiresElevation(item.SourceKind) && !_adminPrivilegeService.IsRunningAsAdministrator())
            {
                return new StartupToggleResult
                {
                    Succeeded = false,
                    Message = "This startup entry applies to all users and requires administrator privileges to change. Restart Wise Cleaner as an administrator and try again."
                };
            }

            try
            {
                // Strict load again, so a corrupt backup file fails the toggle instead of being
                // rewritten from a partial list.
                var backups = LoadBackups(fallBackToEmpty: false);
                if (IsFolderKind(item.SourceKind))
                {
                    // Rebuilt with the same kind-prefixed name DisableAsync used, so the file is
                    // found again from item.Command and SourceKind alone.
                    var stashedPath = Path.Combine(_backupShortcutsDirectory, $"{item.SourceKind}-{Path.GetFileName(item.Command)}");
                    // When no stashed file exists, nothing is moved, yet the record is still
                    // removed below and the call reports success.
                    if (File.Exists(stashedPath))
                    {
                        // Moves back to the original path held in item.Command, replacing any file
                        // that has appeared there since.
                        File.Move(stashedPath, item.Command, overwrite: true);
                    }
                }
                else
                {
                    var (root, subKeyPath) = RegistryLocationFor(item.SourceKind);
                    // Creates the Run key when it is absent, so a deleted key does not block
                    // restoring the value.
                    using var key = root.OpenSubKey(subKeyPath, writable: true) ?? root.CreateSubKey(subKeyPath);
                    // Writes the command as a string value named after the entry, the same name
                    // DisableAsync removed.
                    key.SetValue(item.Name, item.Command);
                }

                backups.RemoveAll(b => b.Name == item.Name && b.SourceKind == item.SourceKind);
                // The record is dropped only after the entry is back in the registry or folder.
                SaveBackups(backups);

                return new StartupToggleResult
                {
                    Succeeded = true,
                    Message = $"{item.Name} enabled. It will start with Windows again."
                };
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Could not enable startup item {Name}.", item.Name);
                return new StartupToggleResult
                {
                    Succeeded = false,
                    Message = $"Could not enable {item.Name}: {exception.Message}"
                };
            }
        }, cancellationToken);
    }

    // Folder-based startup entries are just files/shortcuts in a Startup folder,
    // moved off to disable rather than edited in place.
    private static bool IsFolderKind(StartupSourceKind kind) =>
        kind is StartupSourceKind.CurrentUserFolder or StartupSourceKind.AllUsersFolder;

    // Disabling an all-users Run entry or all-users Startup-folder shortcut both touch
    // HKEY_LOCAL_MACHINE / C:\ProgramData, which a non-elevated process can't write to.
    private static bool RequiresElevation(StartupSourceKind kind) =>
        kind is StartupSourceKind.AllUsersRun or StartupSourceKind.AllUsersRun32 or StartupSourceKind.AllUsersFolder;

    /// <summary>
    /// Maps a registry-based source kind to its Run key. AllUsersRun32 is the flat
    /// HKLM\...\WOW6432Node\Microsoft\Windows\CurrentVersion\Run location, the 32-bit
    /// counterpart to AllUsersRun.
    /// </summary>
    private static (RegistryKey Root, string SubKeyPath) RegistryLocationFor(StartupSourceKind kind) => kind switch
    {
        StartupSourceKind.CurrentUserRun => (Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Run"),
        StartupSourceKind.AllUsersRun => (Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"),
        StartupSourceKind.AllUsersRun32 => (Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run"),
        _ => throw new InvalidOperationException($"{kind} is not a registry-based startup source.")
    };

    // Reverses the source label reported by the startup applications provider;
    // unrecognised labels fall back to the current user's Run key.
    private static StartupSourceKind SourceKindFromLabel(string label) => label switch
    {
        "Current user (Run)" => StartupSourceKind.CurrentUserRun,
        "All users (Run)" => StartupSourceKind.AllUsersRun,
        "All users, 32-bit (Run)" => StartupSourceKind.AllUsersRun32,
        "Current user (Startup folder)" => StartupSourceKind.CurrentUserFolder,
        "All users (Startup folder)" => StartupSourceKind.AllUsersFolder,
        _ => StartupSourceKind.CurrentUserRun
    };

    /// <summary>
    /// Inverse of SourceKindFromLabel for the five known kinds; gives disabled entries, which the
    /// provider no longer reports, the same labels as enabled ones.
    /// </summary>
    private static string LabelFromSourceKind(StartupSourceKind kind) => kind switch
    {
        StartupSourceKind.CurrentUserRun => "Current user (Run)",
        StartupSourceKind.AllUsersRun => "All users (Run)",
        StartupSourceKind.AllUsersRun32 => "All users, 32-bit (Run)",
        StartupSourceKind.CurrentUserFolder => "Current user (Startup folder)",
        StartupSourceKind.AllUsersFolder => "All users (Startup folder)",
        _ => "Unknown"
    };

    // The toggles don't fall back to an empty list: saving it would erase the records of a file
    // that is only corrupt or briefly unreadable.
    private List<DisabledStartupRecord> LoadBackups(bool fallBackToEmpty = true)
    {
        try
        {
            if (!File.Exists(_backupFilePath))
            {
                return new List<DisabledStartupRecord>();
            }

            var json = File.ReadAllText(_backupFilePath);
            // A file holding the JSON literal null also yields an empty list.
            return System.Text.Json.JsonSerializer.Deserialize<List<DisabledStartupRecord>>(json) ?? new List<DisabledStartupRecord>();
        }
        catch (Exception exception) when (fallBackToEmpty)
        {
            // Reached only when fallBackToEmpty is true; otherwise the when filter lets the
            // exception pass to the calling toggle's catch.
            _logger.LogWarning(exception, "Could not read the disabled-startup-items backup file.");
            return new List<DisabledStartupRecord>();
        }
    }

    private void SaveBackups(List<DisabledStartupRecord> backups)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(backups);
        // Rewrites the whole file from the given list; an empty list is saved as [] instead of the
        // file being deleted.
        File.WriteAllText(_backupFilePath, json);
    }
}
