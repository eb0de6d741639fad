/*
 * Immutable record carrying a latest version string with its download and release-notes links.
 */
namespace IxriZo.Contracts.Portal;

public record DownloadInfoResponse(string LatestVersion, string DownloadUrl, string ReleaseNotesUrl);
