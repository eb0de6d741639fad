using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services;
using IxriZo.ScanEngine.Providers;

namespace IxriZo.Tests.Desktop;

public class StartupManagerTests
{
    [Fact]
    public async Task StartupFolderEntry_IsDisabledThenEnabledAgain()
    {
        using var appData = new TempDirectory();
        using var startupFolder = new TempDirectory();
        var shortcut = startupFolder.File("Notes.lnk", "shortcut");
        var service = new StartupManagerService(
            new StartupApplicationsProvider(NullLogger<StartupApplicationsProvider>.Instance),
            new AdminPrivilegeService(),
            NullLogger<StartupManagerService>.Instance,
            appData.Path);

        var disabled = await service.DisableAsync(new ManagedStartupItem
        {
            Name = "Notes",
            Command = shortcut,
            SourceLabel = "Current user (Startup folder)",
            SourceKind = StartupSourceKind.CurrentUserFolder,
            IsEnabled = true
        });

        Assert.True(disabled.Succeeded, disabled.Message);
        Assert.False(File.Exists(shortcut));
        var listed = Assert.Single(await service.GetItemsAsync(), item => item.Name == "Notes");
        Assert.False(listed.IsEnabled);
        Assert.Equal("Current user (Startup folder)", listed.SourceLabel);

        var enabled = await service.EnableAsync(listed);

        Assert.True(enabled.Succeeded, enabled.Message);
        Assert.Equal("shortcut", File.ReadAllText(shortcut));
        Assert.DoesNotContain(await service.GetItemsAsync(), item => item.Name == "Notes" && !item.IsEnabled);
    }
}
