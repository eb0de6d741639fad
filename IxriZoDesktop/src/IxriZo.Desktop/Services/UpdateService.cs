/*
 * Asks the portal API for the latest release and turns the answer into an UpdateCheckResult,
 * returning a download link only when the check succeeds and the release is newer. Network
 * failures, a null response, a download URL that looks like an uninstaller setup package and
 * unparsable version strings each give a failed result with a user-facing message. Versions are
 * compared on major, minor and build against the version reported by the machine identity service.
 */
using Microsoft.Extensions.Logging;
using IxriZo.Contracts.Portal;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

public class UpdateService : IUpdateService
{
    private readonly IApiClient _apiClient;
    private readonly IMachineIdentityService _machineIdentityService;
    private readonly ILogger<UpdateService> _logger;

    public UpdateService(
        IApiClient apiClient,
        IMachineIdentityService machineIdentityService,
        ILogger<UpdateService> logger)
    {
        _apiClient = apiClient;
        _machineIdentityService = machineIdentityService;
        _logger = logger;
    }

    public async Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken = default)
    {
        DownloadInfoResponse? response;

        try
        {
            // Only HTTP failures and TaskCanceledException, which covers timeouts and token
            // cancellation, become a failed result. Any other exception propagates to the caller.
            response = await _apiClient.GetLatestVersionAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            _logger.LogWarning(ex, "Could not reach the update server.");
            return new UpdateCheckResult(
                Success: false,
                IsUpdateAvailable: false,
                LatestVersion: null,
                DownloadUrl: null,
                ErrorMessage: "Could not reach the update server. Check your internet connection and try again.");
        }

        // A null body gets the same message as an unreachable server.
        if (response is null)
        {
            return new UpdateCheckResult(
                Success: false,
                IsUpdateAvailable: false,
                LatestVersion: null,
                DownloadUrl: null,
                ErrorMessage: "Could not reach the update server. Check your internet connection and try again.");
        }

        // This check runs before version parsing, so a matching URL fails the check even when the
        // version is newer. LatestVersion is still returned.
        if (LooksLikeUninstallerSetup(response.DownloadUrl))
        {
            _logger.LogWarning("Rejected an update payload that pointed at WELLEVIK Uninstaller Setup.");
            return new UpdateCheckResult(
                Success: false,
                IsUpdateAvailable: false,
                LatestVersion: response.LatestVersion,
                DownloadUrl: null,
                ErrorMessage: "The update feed pointed at a different product. Wise Cleaner was not updated.");
        }

        var latestVersionText = response.LatestVersion;
        var currentVersionText = _machineIdentityService.GetAppVersion();
        // Version.TryParse needs at least a major and a minor part, so a value such as "3" or
        // "v3.1" ends up here.
        if (!System.Version.TryParse(latestVersionText, out var latestVersion)
            || !System.Version.TryParse(currentVersionText, out var currentVersion))
        {
            _logger.LogWarning(
                "Could not compare versions (latest={Latest}, current={Current}).",
                latestVersionText, currentVersionText);
            return new UpdateCheckResult(
                Success: false,
                IsUpdateAvailable: false,
                LatestVersion: latestVersionText,
                DownloadUrl: null,
                ErrorMessage: "Could not determine whether an update is available.");
        }

        var isNewer = CompareIgnoringRevision(latestVersion, currentVersion) > 0;
        return new UpdateCheckResult(
            Success: true,
            IsUpdateAvailable: isNewer,
            LatestVersion: latestVersionText,
            DownloadUrl: isNewer ? response.DownloadUrl : null,
            ErrorMessage: null);
    }

    internal static bool LooksLikeUninstallerSetup(string? url)
    {
        // Matches a case-insensitive substring anywhere in the URL, query string included. Null,
        // empty or whitespace URLs never match.
        return !string.IsNullOrWhiteSpace(url)
               && (url.Contains("WelleVikUninstaller-Setup", StringComparison.OrdinalIgnoreCase)
                   || url.Contains("uninstaller-setup", StringComparison.OrdinalIgnoreCase));
    }

    // Compares major, minor and build; the revision segment is ignored.
    private static int CompareIgnoringRevision(System.Version a, System.Version b)
    {
        var c = a.Major.CompareTo(b.Major);
        if (c != 0)
        {
            return c;
        }

        c = a.Minor.CompareTo(b.Minor);
        if (c != 0)
        {
            return c;
        }

        // Version reports Build as -1 when the string has only two parts, so clamping to 0 makes
        // "2.1" and "2.1.0" compare equal.
        return Math.Max(a.Build, 0).CompareTo(Math.Max(b.Build, 0));
    }
}
