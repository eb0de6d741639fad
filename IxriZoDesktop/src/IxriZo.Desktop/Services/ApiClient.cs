/*
 * Wraps the injected HttpClient for portal calls; the relative request path resolves only against
 * the client's BaseAddress, so that must be set before use.
 */
using System.Net.Http.Json;
using IxriZo.Contracts.Portal;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

/// <summary>Calls the IxriZo portal server at the configured Api:BaseUrl.</summary>
public class ApiClient : IApiClient
{
    private readonly HttpClient _httpClient;

    public ApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<DownloadInfoResponse?> GetLatestVersionAsync(CancellationToken cancellationToken = default)
    {
        // GetFromJsonAsync throws on a non-success status code and yields null when the body is
        // the JSON literal null.
        return _httpClient.GetFromJsonAsync<DownloadInfoResponse>("api/portal/download", cancellationToken);
    }
}
