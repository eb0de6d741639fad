/*
 * Resolves the requested page view model from the container and publishes it as CurrentPage, whose
 * generated setter raises PropertyChanged so a bound shell swaps pages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

public partial class NavigationService : ObservableObject, INavigationService
{
    private readonly IServiceProvider _services;

    [ObservableProperty] private object? currentPage;

    public NavigationService(IServiceProvider services)
    {
        _services = services;
    }

    public void NavigateTo(Type pageViewModelType)
    {
        // GetRequiredService throws if the type is not registered; whether a fresh instance comes
        // back depends on its registered lifetime.
        CurrentPage = _services.GetRequiredService(pageViewModelType);
    }
}
