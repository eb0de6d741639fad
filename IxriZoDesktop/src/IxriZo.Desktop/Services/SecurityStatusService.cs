/*
 * Produces the Defender entry for the security checks by querying WMI on a thread-pool thread and
 * mapping the two protection flags to a ScanStatus. GetChecksAsync wraps that single result in a
 * one-item list. QueryDefender does not let exceptions escape: any failure is logged as a warning
 * and becomes an Info result.
 */
using System.Management;
using Microsoft.Extensions.Logging;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;
using IxriZo.ScanEngine.Models;

namespace IxriZo.Desktop.Services;

/// <summary>
/// Reads Microsoft Defender's state from WMI. Antivirus off is critical, real-time protection
/// off is a warning; when Defender cannot be read the check is informational only.
/// </summary>
public class SecurityStatusService : ISecurityStatusService
{
    /// <summary>
    /// Every result, healthy or not, carries this name, so the check keeps one identity in the
    /// list.
    /// </summary>
    private const string DefenderCheckName = "Windows Defender";

    private readonly ILogger<SecurityStatusService> _logger;

    public SecurityStatusService(ILogger<SecurityStatusService> logger)
    {
        _logger = logger;
    }

    public Task<IReadOnlyList<SecurityCheck>> GetChecksAsync(CancellationToken cancellationToken = default)
    {
        // The token can only stop the task before it starts; the WMI query itself does not observe
        // it.
        return Task.Run<IReadOnlyList<SecurityCheck>>(() => [QueryDefender()], cancellationToken);
    }

    private SecurityCheck QueryDefender()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\Microsoft\Windows\Defender",
                "SELECT AntivirusEnabled, RealTimeProtectionEnabled FROM MSFT_MpComputerStatus");

            // Only the first returned object is used; if the query returns none, the loop ends and
            // the Info result at the bottom applies.
            foreach (ManagementObject mo in searcher.Get())
            {
                // The is true pattern counts a null or non-boolean property value as off.
                var antivirusOn = mo["AntivirusEnabled"] is true;
                var realTimeOn = mo["RealTimeProtectionEnabled"] is true;

                // Antivirus state outranks real-time state, so (false, true) still yields
                // Critical; only (true, true) is Healthy.
                return (antivirusOn, realTimeOn) switch
                {
                    (false, _) => Check(ScanStatus.Critical, "Antivirus protection is turned off."),
                    (true, false) => Check(ScanStatus.Warning, "Real-time protection is turned off."),
                    _ => Check(ScanStatus.Healthy, "Antivirus and real-time protection are on."),
                };
            }
        }
        catch (Exception exception)
        {
            // The exception is logged, then control falls through to the Info result rather than
            // failing the whole check list.
            _logger.LogWarning(exception, "Could not query Windows Defender status via WMI.");
        }

        // Reached both when the query returns no objects and after a caught exception.
        return Check(ScanStatus.Info, "Windows Defender status could not be read.");
    }

    private static SecurityCheck Check(ScanStatus status, string summary) =>
        new() { Name = DefenderCheckName, Status = status, Summary = summary };
}
