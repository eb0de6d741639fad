using CommunityToolkit.Mvvm.ComponentModel;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

/// <summary>Shows the shared telemetry hub's live readings, which it keeps up to date itself.</summary>
public class DashboardViewModel : ObservableObject
{
    public DashboardViewModel(ITelemetryHub telemetry)
    {
        Telemetry = telemetry;
    }

    /// <summary>
    /// Bound directly; the shared hub is the one that updates the values.
    /// </summary>
    public ITelemetryHub Telemetry { get; }
}
