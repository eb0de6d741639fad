/*
 * Puts the main shell into the window content and opens the dashboard page. InitializeAsync does
 * both synchronously and returns an already completed task.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

/// <summary>The shell window's content: the main shell with its page list, opened on the dashboard.</summary>
public partial class AppShellViewModel : ObservableObject
{
    private readonly MainShellViewModel _mainShellViewModel;
    private readonly INavigationService _navigationService;

    [ObservableProperty] private object? currentViewModel;

    public AppShellViewModel(MainShellViewModel mainShellViewModel, INavigationService navigationService)
    {
        _mainShellViewModel = mainShellViewModel;
        _navigationService = navigationService;
    }

    public Task InitializeAsync()
    {
        CurrentViewModel = _mainShellViewModel;
        // Resolving DashboardViewModel goes through the container, so it must be registered or
        // navigation throws.
        _navigationService.NavigateTo(typeof(DashboardViewModel));
        return Task.CompletedTask;
    }
}
