/*
 * Drives the duplicate finder page: scans a folder into Groups, then removes redundant copies one
 * group at a time, with Message reporting the last scan or deletion result.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

public partial class DuplicateFinderViewModel : ObservableObject
{
    private readonly IDuplicateFinderService _duplicateFinderService;

    /// <summary>
    /// Starts at the user's Documents folder; ScanAsync passes the current Folder to the service.
    /// </summary>
    [ObservableProperty] private string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    [ObservableProperty] private string? message;

    public ObservableCollection<DuplicateFileGroup> Groups { get; } = new();

    public DuplicateFinderViewModel(IDuplicateFinderService duplicateFinderService)
    {
        _duplicateFinderService = duplicateFinderService;
    }

    [RelayCommand]
    private async Task ScanAsync()
    {
        // Clearing first leaves the list and Message empty while the scan runs; if the scan
        // throws, they stay empty.
        Groups.Clear();
        Message = null;

        foreach (var group in await _duplicateFinderService.ScanAsync(Folder))
        {
            Groups.Add(group);
        }

        // With 3 groups found this reads "3 group(s) of duplicate files found."; with none, the
        // no-duplicates line.
        Message = Groups.Count == 0 ? "No duplicate files found." : $"{Groups.Count} group(s) of duplicate files found.";
    }

    // Keeps the first copy of the group and sends the others to the Recycle Bin.
    [RelayCommand]
    private async Task DeleteDuplicatesAsync(DuplicateFileGroup group)
    {
        // Skip(1) keeps the first path; for a group of three paths, only the last two are sent.
        var outcome = await _duplicateFinderService.DeleteToRecycleBinAsync(group.FilePaths.Skip(1).ToList());
        // Bytes become megabytes by dividing by 1024 twice: 1,572,864 bytes shows as 1.5 MB,
        // 5,242,880 as 5 MB.
        Message = $"{outcome.DeletedCount} duplicate(s) moved to the Recycle Bin, " +
                  $"{outcome.RecoveredBytes / 1024.0 / 1024.0:0.#} MB freed, {outcome.FailedCount} failed.";
        // The group leaves the list only when no copy failed; one failure keeps the whole group
        // shown.
        if (outcome.FailedCount == 0)
        {
            Groups.Remove(group);
        }
    }
}
