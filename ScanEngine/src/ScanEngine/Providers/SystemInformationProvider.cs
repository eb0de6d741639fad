/*
 * Builds a SystemInfoModel from one registry read, five WMI queries, Environment.ProcessorCount
 * and a DriveInfo scan. RunAsync then turns the model into a result whose status is always Info,
 * so this provider never raises a warning. Collect runs every query synchronously on each call and
 * caches nothing. Each registry and WMI query catches its own exceptions, logs a warning and falls
 * back to placeholder text, empty text or zero, so one failing source does not stop the others.
 * The WMI queries other than the graphics card use the first row returned.
 */
using System.Management;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Providers;

/// <summary>
/// Collects identity-rich system facts: Windows version, CPU, RAM, motherboard, BIOS and GPU.
/// Uses the registry for Windows version (cheap, exact) and WMI for hardware identity.
/// </summary>
public class SystemInformationProvider : ISystemInformationProvider
{
    private readonly ILogger<SystemInformationProvider> _logger;

    public string Id => "system-information";
    public string DisplayName => "System Information";

    public SystemInformationProvider(ILogger<SystemInformationProvider> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Synchronous despite the Task signature: the WMI queries block the caller, and the token is
    /// unused.
    /// </summary>
    public Task<SystemInfoModel> GetSystemInfoAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(Collect());
    }

    public Task<ScanResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var info = Collect();

        // The Motherboard and BIOS lines are trimmed because an empty product or version would
        // leave a trailing space; for example, "Unknown " becomes "Unknown".
        var details = new Dictionary<string, string>
        {
            ["Windows"] = $"{info.WindowsProductName} ({info.WindowsDisplayVersion}, build {info.WindowsBuildNumber})",
            ["CPU"] = $"{info.ProcessorName} ({info.LogicalProcessorCount} logical processors)",
            ["RAM"] = $"{info.TotalPhysicalMemoryGb:0.#} GB",
            ["GPU"] = info.GraphicsCardName,
            ["Motherboard"] = $"{info.MotherboardManufacturer} {info.MotherboardProduct}".Trim(),
            ["BIOS"] = $"{info.BiosManufacturer} {info.BiosVersion}".Trim(),
            ["Drives"] = string.Join(", ", info.Drives.Select(d => d.Name)),
        };

        return Task.FromResult(new ScanResult
        {
            ProviderId = Id,
            DisplayName = DisplayName,
            Status = ScanStatus.Info,
            Summary = $"{info.WindowsProductName}, {info.ProcessorName}, {info.TotalPhysicalMemoryGb:0.#} GB RAM.",
            Details = details
        });
    }

    /// <summary>
    /// Public and synchronous, so callers can get the model without the scan wrapper. Its Drives
    /// list applies the same fixed-and-ready filter as the disk-space provider, through the local
    /// QueryDrives.
    /// </summary>
    public SystemInfoModel Collect()
    {
        var (productName, displayVersion, buildNumber) = ReadWindowsVersion();
        var (motherboardManufacturer, motherboardProduct) = QueryBaseBoard();
        var (biosManufacturer, biosVersion) = QueryBios();

        return new SystemInfoModel
        {
            WindowsProductName = productName,
            WindowsDisplayVersion = displayVersion,
            WindowsBuildNumber = buildNumber,
            ProcessorName = QueryProcessorName(),
            LogicalProcessorCount = Environment.ProcessorCount,
            TotalPhysicalMemoryGb = QueryTotalPhysicalMemoryGb(),
            GraphicsCardName = QueryGraphicsCardName(),
            MotherboardManufacturer = motherboardManufacturer,
            MotherboardProduct = motherboardProduct,
            BiosManufacturer = biosManufacturer,
            BiosVersion = biosVersion,
            Drives = QueryDrives()
        };
    }

    private (string productName, string displayVersion, string buildNumber) ReadWindowsVersion()
    {
        try
        {
            // The key is opened read-only. If the path is missing, key is null and the ?. chains
            // fall back to "Windows" and "Unknown".
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            var productName = key?.GetValue("ProductName") as string ?? "Windows";
            // DisplayVersion is preferred. ReleaseId is used only when DisplayVersion is absent or
            // not a string, and "Unknown" when both are.
            var displayVersion = key?.GetValue("DisplayVersion") as string ?? key?.GetValue("ReleaseId") as string ?? "Unknown";
            var buildNumber = key?.GetValue("CurrentBuildNumber") as string ?? "Unknown";
            // The product name is corrected from the build number before it is returned. Only this
            // success path is normalized; the catch branch returns "Unknown" as is.
            return (NormalizeWindowsProductName(productName, buildNumber), displayVersion, buildNumber);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not read the Windows version from the registry.");
            return ("Unknown", "Unknown", "Unknown");
        }
    }

    /// <summary>
    /// Example: ("Windows 10 Pro", "22631") returns "Windows 11 Pro". ("Windows 10 Pro", "19045")
    /// and a build of "Unknown" both return the name unchanged. A name that does not contain
    /// "Windows 10" passes through even on build 22000 or later.
    /// </summary>
    internal static string NormalizeWindowsProductName(string productName, string buildNumber)
    {
        if (!int.TryParse(buildNumber, out int build) || build < 22000)
        {
            // Not Windows 11 (or unparseable build), return as-is:
            return productName;
        }

        // Replace "Windows 10" with "Windows 11" only when build is 22000+:
        return productName.Replace("Windows 10", "Windows 11", StringComparison.OrdinalIgnoreCase);
    }

    private string QueryProcessorName()
    {
        try
        {
            // Only the first processor row is used, and its name is trimmed; on machines with
            // several processor rows, the rest are ignored.
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor");
            foreach (ManagementObject mo in searcher.Get())
            {
                return (mo["Name"] as string)?.Trim() ?? "Unknown processor";
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not query the processor name via WMI.");
        }
        return "Unknown processor";
    }

    private double QueryTotalPhysicalMemoryGb()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
            foreach (ManagementObject mo in searcher.Get())
            {
                if (mo["TotalPhysicalMemory"] is not null)
                {
                    // Convert.ToUInt64 accepts the boxed numeric WMI value, and dividing by 1024
                    // three times gives GiB: 17,179,869,184 bytes yields 16.0.
                    return Convert.ToUInt64(mo["TotalPhysicalMemory"]) / 1024.0 / 1024.0 / 1024.0;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not query total physical memory via WMI.");
        }
        // Zero stands for unknown; the RAM detail and the summary then show "0 GB".
        return 0;
    }

    private string QueryGraphicsCardName()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
            // Unlike the processor query, this loop skips rows with an empty name, so the first
            // named adapter is reported. With several adapters, only that one appears.
            foreach (ManagementObject mo in searcher.Get())
            {
                var name = (mo["Name"] as string)?.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not query the graphics card name via WMI.");
        }
        return "Unknown graphics card";
    }

    private (string manufacturer, string product) QueryBaseBoard()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Product FROM Win32_BaseBoard");
            foreach (ManagementObject mo in searcher.Get())
            {
                var manufacturer = (mo["Manufacturer"] as string)?.Trim() ?? "Unknown";
                // A missing product becomes empty rather than "Unknown", so the combined
                // Motherboard line then shows just the manufacturer.
                var product = (mo["Product"] as string)?.Trim() ?? "";
                return (manufacturer, product);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not query motherboard information via WMI.");
        }
        return ("Unknown", "");
    }

    private (string manufacturer, string version) QueryBios()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Manufacturer, SMBIOSBIOSVersion FROM Win32_BIOS");
            foreach (ManagementObject mo in searcher.Get())
            {
                var manufacturer = (mo["Manufacturer"] as string)?.Trim() ?? "Unknown";
                // As with the motherboard, a missing version is left empty, so the BIOS line falls
                // back to the manufacturer alone.
                var version = (mo["SMBIOSBIOSVersion"] as string)?.Trim() ?? "";
                return (manufacturer, version);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not query BIOS information via WMI.");
        }
        return ("Unknown", "");
    }

    private List<DriveInfoModel> QueryDrives()
    {
        var drives = new List<DriveInfoModel>();
        // Uses the same filter as DiskSpaceAnalysisProvider.CollectDrives: only ready fixed drives
        // are kept, and a drive that throws is logged and skipped.
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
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
