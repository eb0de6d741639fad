// Stand-in for the IxriZo portal server, which cannot be had: serves only the update feed that the desktop app reads.
using IxriZo.Contracts.Portal;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

// The latest release comes from the "Release" section of appsettings.json.
app.MapGet("/api/portal/download", (IConfiguration configuration) =>
{
    var release = configuration.GetSection("Release");
    return new DownloadInfoResponse(
        release["LatestVersion"] ?? "",
        release["DownloadUrl"] ?? "",
        release["ReleaseNotesUrl"] ?? "");
});

app.Run();
