/*
 * Holds the fixed page list and forwards a chosen page's view model type to the navigation
 * service, whose CurrentPage the view reads back through Navigation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

/// <summary>
/// Title is the display name and, with spaces removed, the capture file name: "Smart Scan" becomes
/// SmartScan.png.
/// </summary>
public record ShellPage(string Title, Type ViewModelType);

/// <summary>The page list beside the current page.</summary>
public partial class MainShellViewModel : ObservableObject
{
    public MainShellViewModel(INavigationService navigation)
    {
        Navigation = navigation;
    }

    /// <summary>
    /// The list order is the display and capture order; Dashboard comes first, though
    /// AppShellViewModel also navigates to it directly at start.
    /// </summary>
    public IReadOnlyList<ShellPage> Pages { get; } =
    [
        new("Dashboard", typeof(DashboardViewModel)),
        new("Smart Scan", typeof(SmartScanViewModel)),
        new("Startup Manager", typeof(StartupManagerViewModel)),
        new("Duplicate Finder", typeof(DuplicateFinderViewModel)),
        new("Installed Apps", typeof(InstalledAppsViewModel)),
        new("Health Timeline", typeof(HealthTimelineViewModel)),
        new("Settings", typeof(SettingsViewModel)),
    ];

    public INavigationService Navigation { get; }

    [RelayCommand]
    private void Navigate(ShellPage page)
    {
        // The page's view model type goes to the container, so each type listed above must be
        // registered.
        Navigation.NavigateTo(page.ViewModelType);
    }
}
