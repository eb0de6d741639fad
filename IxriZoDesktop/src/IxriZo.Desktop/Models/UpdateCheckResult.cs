/*
 * When Success is false, SettingsViewModel shows ErrorMessage instead of the version fields.
 */
namespace IxriZo.Desktop.Models;

public record UpdateCheckResult(
    bool Success,
    bool IsUpdateAvailable,
    string? LatestVersion,
    string? DownloadUrl,
    string? ErrorMessage);
