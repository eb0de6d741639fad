/*
 * Lists installed programs by reading the Uninstall keys in the registry, and launches a chosen
 * program's uninstaller. Entries are read from three locations, filtered down to user-facing
 * programs that have both a name and an uninstall command, deduplicated by display name, and
 * sorted. LaunchUninstaller splits the stored uninstall command into an executable and its
 * arguments and starts it through the shell.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services
{
    public class InstalledAppsService : IInstalledAppsService
    {
        private readonly ILogger<InstalledAppsService> _logger;

        /// <summary>
        /// The order matters: deduplication keeps the first entry seen for each name, so the 64-bit
        /// machine key wins over the 32-bit view, and both win over the per-user key.
        /// </summary>
        private static readonly (RegistryKey Root, string Path)[] UninstallKeyLocations =
        {
            (Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
            (Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"),
            (Registry.CurrentUser,  @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
        };

        public InstalledAppsService(ILogger<InstalledAppsService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Failures are contained at two levels: a location that cannot be opened is logged and
        /// skipped, and so is a single unreadable entry, so one bad key never empties the list.
        /// Deduplication and sorting both ignore case.
        /// </summary>
        public Task<IReadOnlyList<InstalledAppInfo>> GetInstalledAppsAsync(CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                var apps = new List<InstalledAppInfo>();

                foreach (var (root, path) in UninstallKeyLocations)
                {
                    try
                    {
                        using var key = root.OpenSubKey(path);
                        if (key is null)
                            continue;

                        foreach (var subKeyName in key.GetSubKeyNames())
                        {
                            try
                            {
                                using var subKey = key.OpenSubKey(subKeyName);
                                var app = ReadApp(subKey);
                                if (app is not null)
                                    apps.Add(app);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogDebug(ex, "Could not read uninstall entry {SubKey}.", subKeyName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Could not open uninstall registry key {Path}.", path);
                    }
                }

                // Deduplicate by DisplayName (64/32-bit may both list same app).
                var deduped = apps
                    .GroupBy(a => a.DisplayName, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .OrderBy(a => a.DisplayName, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                return (IReadOnlyList<InstalledAppInfo>)deduped;
            }, cancellationToken);
        }

        /// <summary>
        /// Returns null for anything that should not be offered for uninstall; missing optional
        /// values are shown as "Unknown" or left empty.
        /// </summary>
        private static InstalledAppInfo? ReadApp(RegistryKey? subKey)
        {
            if (subKey is null)
                return null;

            var displayName = subKey.GetValue("DisplayName") as string;
            var uninstallString = subKey.GetValue("UninstallString") as string;

            // Must have both a name and an uninstaller to be uninstallable.
            if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(uninstallString))
                return null;

            // Skip Windows system components and updates.
            if (subKey.GetValue("SystemComponent") is 1)
                return null;
            // Any ParentKeyName value, whatever its content, excludes the entry.
            if (subKey.GetValue("ParentKeyName") is not null)
                return null;

            var installDateLabel = "Unknown";
            // Only an eight-digit year-month-day string parses; any other format or a missing
            // value leaves the label as "Unknown".
            if (subKey.GetValue("InstallDate") is string installDateRaw
                && DateTime.TryParseExact(installDateRaw, "yyyyMMdd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var installDate))
            {
                installDateLabel = installDate.ToString("MMM d, yyyy");
            }

            var sizeLabel = "Unknown";
            var sizeKb = 0;
            // EstimatedSize is in kilobytes. 51,200 KB becomes 50 MB and shows as "50 MB";
            // 2,097,152 KB becomes 2048 MB, which reaches the GB branch and shows as "2 GB". Zero,
            // negative and non-DWORD values stay "Unknown" with a size of 0.
            if (subKey.GetValue("EstimatedSize") is int sizeKbValue && sizeKbValue > 0)
            {
                sizeKb = sizeKbValue;
                var mb = sizeKb / 1024.0;
                sizeLabel = mb >= 1024.0 ? $"{mb / 1024.0:0.##} GB" : $"{mb:0.#} MB";
            }

            return new InstalledAppInfo
            {
                DisplayName = displayName,
                Publisher = subKey.GetValue("Publisher") as string ?? "Unknown",
                Version = subKey.GetValue("DisplayVersion") as string ?? "Unknown",
                InstallDateLabel = installDateLabel,
                EstimatedSizeLabel = sizeLabel,
                EstimatedSizeKb = sizeKb,
                InstallLocation = subKey.GetValue("InstallLocation") as string ?? "",
                UninstallString = uninstallString,
            };
        }

        /// <summary>
        /// Exceptions from starting the process are not caught here and reach the caller.
        /// </summary>
        public void LaunchUninstaller(InstalledAppInfo app)
        {
            // The uninstall string is typically a full quoted command line.
            // We need to split it into an executable path and arguments for ProcessStartInfo.
            var (fileName, arguments) = ParseCommandLine(app.UninstallString);

            // With shell execution, a bare name such as an installer tool is resolved by the shell
            // rather than needing a full path.
            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
            };

            Process.Start(psi);
        }

        private static (string FileName, string Arguments) ParseCommandLine(string commandLine)
        {
            commandLine = commandLine.Trim();

            // Quoted executable path: "C:\...\uninst.exe" /S
            if (commandLine.StartsWith('"'))
            {
                var closeQuote = commandLine.IndexOf('"', 1);
                if (closeQuote > 0)
                {
                    var fileName = commandLine[1..closeQuote];
                    var arguments = commandLine[(closeQuote + 1)..].Trim();
                    return (fileName, arguments);
                }
            }

            // Unquoted: executable path may contain spaces (e.g., C:\Program Files\app\uninst.exe).
            // Heuristic: the path ends at the first space that is followed by a / or - (common
            // uninstall flags). Without such a flag, the whole line is the path if that file exists;
            // otherwise the path ends at the first space.
            var spaceIdx = -1;
            for (var i = commandLine.IndexOf(' '); i >= 0; i = commandLine.IndexOf(' ', i + 1))
            {
                if (i + 1 < commandLine.Length && (commandLine[i + 1] == '/' || commandLine[i + 1] == '-'))
                {
                    spaceIdx = i;
                    break;
                }
            }
            if (spaceIdx < 0 && !File.Exists(commandLine))
                spaceIdx = commandLine.IndexOf(' ');

            if (spaceIdx >= 0)
            {
                return (commandLine[..spaceIdx], commandLine[(spaceIdx + 1)..].Trim());
            }

            // A line with no spaces, or one that names an existing file, is returned whole with
            // empty arguments.
            return (commandLine, "");
        }
    }
}
