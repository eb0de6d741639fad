/*
 * Exercises disabling and re-enabling startup-folder shortcuts in temporary folders. A disabled
 * shortcut leaves its folder and comes back with the same content. Two shortcuts of one name each
 * return to their own path. An unparseable backup of disabled items makes a disable fail without
 * touching either file. Each test gives the service its own data folder, where that backup lives.
 */
using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services;
using IxriZo.Desktop.Services.Interfaces;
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
        var service = CreateService(appData.Path, new AdminPrivilegeService());

        // Command holds the shortcut's full path, which the test later checks is removed and then
        // restored.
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
        // Filtering by name keeps the check to this test's entry; the disabled item must still be
        // listed with its original source label.
        var listed = Assert.Single(await service.GetItemsAsync(), item => item.Name == "Notes");
        Assert.False(listed.IsEnabled);
        Assert.Equal("Current user (Startup folder)", listed.SourceLabel);

        // The listed item is passed back as is, so enabling relies on what the service kept when
        // disabling.
        var enabled = await service.EnableAsync(listed);

        Assert.True(enabled.Succeeded, enabled.Message);
        Assert.Equal("shortcut", File.ReadAllText(shortcut));
        Assert.DoesNotContain(await service.GetItemsAsync(), item => item.Name == "Notes" && !item.IsEnabled);
    }

    [Fact]
    public async Task ShortcutsOfOneNameInTheUserAndAllUsersFolders_AreEachRestoredToTheirOwnFolder()
    {
        using var appData = new TempDirectory();
        using var userFolder = new TempDirectory();
        using var allUsersFolder = new TempDirectory();
        var userShortcut = userFolder.File("Notes.lnk", "user");
        var allUsersShortcut = allUsersFolder.File("Notes.lnk", "all users");
        // Administrator reports elevated rights whatever account runs the test, so the outcome
        // does not depend on that account.
        var service = CreateService(appData.Path, new Administrator());

        Assert.True((await service.DisableAsync(FolderItem(userShortcut, StartupSourceKind.CurrentUserFolder))).Succeeded);
        Assert.True((await service.DisableAsync(FolderItem(allUsersShortcut, StartupSourceKind.AllUsersFolder))).Succeeded);
        // Every disabled entry is enabled, so both Notes entries go back; their distinct contents
        // show that each landed in its own folder.
        foreach (var item in (await service.GetItemsAsync()).Where(item => !item.IsEnabled))
        {
            Assert.True((await service.EnableAsync(item)).Succeeded);
        }

        Assert.Equal("user", File.ReadAllText(userShortcut));
        Assert.Equal("all users", File.ReadAllText(allUsersShortcut));
    }

    [Fact]
    public async Task UnreadableBackupFile_FailsTheDisable_KeepingTheFileAndTheShortcut()
    {
        using var appData = new TempDirectory();
        using var startupFolder = new TempDirectory();
        var shortcut = startupFolder.File("Notes.lnk", "shortcut");
        // The backup is a JSON array cut off partway, so it cannot be parsed.
        const string truncatedBackup = "[{\"Name\":\"Old\",\"Command\":";
        var backupFile = appData.File("disabled-startup-items.json", truncatedBackup);
        var service = CreateService(appData.Path, new AdminPrivilegeService());

        var disabled = await service.DisableAsync(FolderItem(shortcut, StartupSourceKind.CurrentUserFolder));

        Assert.False(disabled.Succeeded);
        // The broken backup must be left unchanged and the shortcut kept, so nothing is lost when
        // the disable fails.
        Assert.Equal(truncatedBackup, File.ReadAllText(backupFile));
        Assert.Equal("shortcut", File.ReadAllText(shortcut));
    }

    /// <summary>
    /// Uses the real startup provider with the given privilege service and data folder.
    /// </summary>
    private static StartupManagerService CreateService(string appDataPath, IAdminPrivilegeService adminPrivilegeService) => new(
        new StartupApplicationsProvider(NullLogger<StartupApplicationsProvider>.Instance),
        adminPrivilegeService,
        NullLogger<StartupManagerService>.Instance,
        appDataPath);

    /// <summary>
    /// Builds an enabled item from a shortcut path: Notes.lnk becomes the name Notes, and the
    /// source label is the kind's enum name.
    /// </summary>
    private static ManagedStartupItem FolderItem(string path, StartupSourceKind sourceKind) => new()
    {
        Name = Path.GetFileNameWithoutExtension(path),
        Command = path,
        SourceLabel = sourceKind.ToString(),
        SourceKind = sourceKind,
        IsEnabled = true
    };

    private sealed class Administrator : IAdminPrivilegeService
    {
        public bool IsRunningAsAdministrator() => true;
    }
}
