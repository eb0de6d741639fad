using System.ComponentModel;

namespace IxriZo.Desktop.Services.Interfaces;

/// <summary>Holds the page the shell shows; navigating resolves the page's view model from the container.</summary>
public interface INavigationService : INotifyPropertyChanged
{
    object? CurrentPage { get; }

    /// <summary>
    /// The type must be registered in the container, or navigation throws.
    /// </summary>
    void NavigateTo(Type pageViewModelType);
}
