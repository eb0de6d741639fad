/*
 * Lists startup entries and toggles one at a time, reloading the whole list after each change so
 * the shown state matches what the service reports.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

public partial class StartupManagerViewModel : ObservableObject
{
    private readonly IStartupManagerService _startupManagerService;

    [ObservableProperty] private IReadOnlyList<ManagedStartupItem> items = [];
    [ObservableProperty] private string? message;

    public StartupManagerViewModel(IStartupManagerService startupManagerService)
    {
        _startupManagerService = startupManagerService;
        // Not awaited: Items stays empty until the first load completes.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        Items = await _startupManagerService.GetItemsAsync();
    }

    [RelayCommand]
    private async Task ToggleAsync(ManagedStartupItem item)
    {
        // An enabled item is disabled and a disabled one enabled; the item's init-only IsEnabled
        // cannot change, so the new state only shows after the reload.
        var result = item.IsEnabled
            ? await _startupManagerService.DisableAsync(item)
            : await _startupManagerService.EnableAsync(item);
        Message = result.Message;
        // Reloads even when the toggle failed, while Message keeps the service's explanation.
        await LoadAsync();
    }
}
