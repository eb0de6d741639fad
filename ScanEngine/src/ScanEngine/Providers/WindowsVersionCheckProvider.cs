/*
 * Judges the installed Windows build through the system-information provider and reports the
 * product name and build as details. The status comes only from the build number; the product name
 * is only echoed in the summary.
 */
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Providers;

/// <summary>
/// Checks that Windows is a version that still gets security updates: Windows 11 (build 22000
/// and later). Windows 10 no longer receives them.
/// </summary>
public class WindowsVersionCheckProvider : IScanProvider
{
    private const int Windows11FirstBuild = 22000;

    private readonly ISystemInformationProvider _systemInformationProvider;

    public string Id => "windows-version-check";
    public string DisplayName => "Windows Version";

    public WindowsVersionCheckProvider(ISystemInformationProvider systemInformationProvider)
    {
        _systemInformationProvider = systemInformationProvider;
    }

    public async Task<ScanResult> RunAsync(CancellationToken cancellationToken = default)
    {
        // An exception from here propagates; the scan engine turns it into an Error result.
        var info = await _systemInformationProvider.GetSystemInfoAsync(cancellationToken);
        var details = new Dictionary<string, string>
        {
            ["Windows"] = info.WindowsProductName,
            ["Build"] = info.WindowsBuildNumber,
        };

        // A build that fails to parse yields Info rather than a warning; otherwise 22631 is
        // Healthy and 19045 gives Warning, with 22000 itself counting as Healthy.
        var (status, summary) = int.TryParse(info.WindowsBuildNumber, out var build) switch
        {
            false => (ScanStatus.Info, "The Windows build could not be read."),
            true when build >= Windows11FirstBuild => (ScanStatus.Healthy, $"{info.WindowsProductName} still receives security updates."),
            true => (ScanStatus.Warning, $"{info.WindowsProductName} no longer receives security updates. Upgrade to Windows 11."),
        };

        return new ScanResult
        {
            ProviderId = Id,
            DisplayName = DisplayName,
            Status = status,
            Summary = summary,
            Details = details
        };
    }
}
