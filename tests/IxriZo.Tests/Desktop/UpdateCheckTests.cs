/*
 * Checks the update service against canned portal replies with no network. A newer release is
 * offered, but one differing only in the fourth version part is not. A download address for
 * another product or an unparseable version fails the check, and a connection error is reported.
 */
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services;

namespace IxriZo.Tests.Desktop;

public class UpdateCheckTests
{
    /// <summary>
    /// Answers every request with the supplied function, so each test decides the reply, or throws
    /// the way a failing server would.
    /// </summary>
    private sealed class PortalHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(answer(request));
    }

    // The app's own version is 1.0.0 (IxriZo.Desktop.csproj).
    private static Task<UpdateCheckResult> CheckAsync(Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        // Requests resolve against this base address; Release checks the resulting full URI.
        var httpClient = new HttpClient(new PortalHandler(answer)) { BaseAddress = new Uri("http://localhost:5080/") };
        return new UpdateService(new ApiClient(httpClient), new MachineIdentityService(), NullLogger<UpdateService>.Instance)
            .CheckForUpdatesAsync();
    }

    /// <summary>
    /// Replies with a JSON release record; in the $$ raw string, {{version}} is interpolated while
    /// single braces stay literal.
    /// </summary>
    private static Func<HttpRequestMessage, HttpResponseMessage> Release(string version, string downloadUrl) => request =>
    {
        Assert.Equal("http://localhost:5080/api/portal/download", request.RequestUri!.ToString());
        return new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(
                $$"""{"latestVersion":"{{version}}","downloadUrl":"{{downloadUrl}}","releaseNotesUrl":""}""",
                System.Text.Encoding.UTF8, "application/json")
        };
    };

    [Fact]
    public async Task UpdateCheck_OffersANewerRelease_AndNotTheSameOneWithAnotherRevision()
    {
        var newer = await CheckAsync(Release("1.2.0", "http://localhost:5080/WiseCleaner-Setup-1.2.0.exe"));
        Assert.True(newer.Success);
        Assert.True(newer.IsUpdateAvailable);
        Assert.Equal("1.2.0", newer.LatestVersion);
        Assert.Equal("http://localhost:5080/WiseCleaner-Setup-1.2.0.exe", newer.DownloadUrl);

        var same = await CheckAsync(Release("1.0.0.7", "http://localhost:5080/WiseCleaner-Setup-1.0.0.7.exe"));
        Assert.True(same.Success);
        Assert.False(same.IsUpdateAvailable);
        Assert.Null(same.DownloadUrl);
    }

    [Fact]
    public async Task UpdateCheck_RefusesAnUninstallerAddressAndAnUnreadableVersion()
    {
        // The version is higher, yet the address names a different installer, so the check must
        // fail and offer nothing.
        var uninstaller = await CheckAsync(Release("9.0.0", "http://localhost:5080/WelleVikUninstaller-Setup.exe"));
        Assert.False(uninstaller.Success);
        Assert.Null(uninstaller.DownloadUrl);
        Assert.Equal("The update feed pointed at a different product. Wise Cleaner was not updated.", uninstaller.ErrorMessage);

        var unreadable = await CheckAsync(Release("latest", "http://localhost:5080/WiseCleaner-Setup.exe"));
        Assert.False(unreadable.Success);
        Assert.Equal("Could not determine whether an update is available.", unreadable.ErrorMessage);
    }

    [Fact]
    public async Task UpdateCheck_ReportsAnUnreachableServer()
    {
        // The handler throws as a refused connection would.
        var result = await CheckAsync(_ => throw new HttpRequestException("Connection refused"));

        Assert.False(result.Success);
        Assert.StartsWith("Could not reach the update server.", result.ErrorMessage);
    }
}
