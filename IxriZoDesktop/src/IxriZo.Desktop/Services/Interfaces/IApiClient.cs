/*
 * Portal calls the app makes; ApiClient fetches the latest download info through it.
 */
using IxriZo.Contracts.Portal;

namespace IxriZo.Desktop.Services.Interfaces;

public interface IApiClient
{
    Task<DownloadInfoResponse?> GetLatestVersionAsync(CancellationToken cancellationToken = default);
}
