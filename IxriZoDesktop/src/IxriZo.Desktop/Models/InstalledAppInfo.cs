/*
 * One installed program as InstalledAppsViewModel lists it; install date and size arrive as
 * ready-made labels, with the size also kept in kilobytes.
 */
namespace IxriZo.Desktop.Models;

public class InstalledAppInfo
{
    public required string DisplayName { get; init; }

    public required string Publisher { get; init; }

    public required string Version { get; init; }

    public required string InstallDateLabel { get; init; }

    public required string EstimatedSizeLabel { get; init; }

    public int EstimatedSizeKb { get; init; }

    public required string InstallLocation { get; init; }

    public required string UninstallString { get; init; }
}
