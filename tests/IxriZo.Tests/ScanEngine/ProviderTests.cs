/*
 * Tests three scan-engine pieces without real hardware: the Windows version check's verdict for
 * each build, product-name correction by build, and temporary-file totals with their one-gigabyte
 * warning.
 */
using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;
using IxriZo.ScanEngine.Providers;

namespace IxriZo.Tests.ScanEngine;

public class ProviderTests
{
    /// <summary>
    /// Supplies fixed system details with a chosen build; RunAsync throws, so any use of it instead
    /// of GetSystemInfoAsync fails the test.
    /// </summary>
    private sealed class FixedSystemInformation(string build) : ISystemInformationProvider
    {
        public string Id => "system-information";
        public string DisplayName => "System Information";
        public Task<ScanResult> RunAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<SystemInfoModel> GetSystemInfoAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new SystemInfoModel
            {
                WindowsProductName = "Windows 11 Pro", WindowsDisplayVersion = "23H2", WindowsBuildNumber = build,
                ProcessorName = "", GraphicsCardName = "", MotherboardManufacturer = "", MotherboardProduct = "",
                BiosManufacturer = "", BiosVersion = "", Drives = []
            });
    }

    /// <summary>
    /// 22000 is the first build counted as supported; Unknown fails to parse and yields Info.
    /// </summary>
    [Theory]
    [InlineData("22000", ScanStatus.Healthy)]
    [InlineData("19045", ScanStatus.Warning)]
    [InlineData("Unknown", ScanStatus.Info)]
    public async Task WindowsVersionCheck_JudgesTheBuild(string build, ScanStatus expected)
    {
        var result = await new WindowsVersionCheckProvider(new FixedSystemInformation(build)).RunAsync();

        Assert.Equal(expected, result.Status);
    }

    /// <summary>
    /// The product name is expected to change to Windows 11 only when the build parses and is at
    /// least 22000.
    /// </summary>
    [Theory]
    [InlineData("Windows 10 Pro", "22631", "Windows 11 Pro")]
    [InlineData("Windows 10 Pro", "19045", "Windows 10 Pro")]
    [InlineData("Windows 10 Pro", "Unknown", "Windows 10 Pro")]
    public void NormalizeWindowsProductName_RenamesWindows10OnlyFromBuild22000(string productName, string build, string expected)
    {
        Assert.Equal(expected, SystemInformationProvider.NormalizeWindowsProductName(productName, build));
    }

    [Fact]
    public async Task TemporaryFiles_AddsUpBothFolders_AndWarnsFromOneGigabyte()
    {
        using var user = new TempDirectory();
        using var windows = new TempDirectory();
        user.File("a.tmp", new string('x', 1000));
        user.File(Path.Combine("nested", "b.tmp"), new string('x', 500));
        windows.File("c.tmp", new string('x', 250));
        // The provider is pointed at two test folders; the user folder total includes its nested
        // file, 1000 + 500 = 1500.
        var provider = new TemporaryFilesEstimationProvider(
            NullLogger<TemporaryFilesEstimationProvider>.Instance, user.Path, windows.Path);

        var report = await provider.GetReportAsync();
        Assert.Equal(1500, report.UserTempBytes);
        Assert.Equal(250, report.WindowsTempBytes);
        Assert.Equal(ScanStatus.Healthy, (await provider.RunAsync()).Status);

        // SetLength gives a file a reported length of exactly 1 GiB, so the total rises to 1 GiB
        // plus 1750 bytes and the check must warn.
        using (var sparse = File.Create(Path.Combine(windows.Path, "big.tmp")))
        {
            sparse.SetLength(1024L * 1024 * 1024);
        }

        Assert.Equal(ScanStatus.Warning, (await provider.RunAsync()).Status);
    }
}
