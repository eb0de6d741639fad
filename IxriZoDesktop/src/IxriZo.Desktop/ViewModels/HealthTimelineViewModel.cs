/*
 * Loads the health timeline once, at construction, and exposes it as rows that pair each entry
 * with its local time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.ViewModels;

/// <summary>
/// LocalTime is computed once here, so the view binds to it rather than converting TimestampUtc
/// itself.
/// </summary>
public record HealthTimelineRow(DateTime LocalTime, HealthTimelineEntry Entry);

public partial class HealthTimelineViewModel : ObservableObject
{
    private readonly IHealthTimelineService _healthTimelineService;

    [ObservableProperty] private IReadOnlyList<HealthTimelineRow> entries = [];

    public HealthTimelineViewModel(IHealthTimelineService healthTimelineService)
    {
        _healthTimelineService = healthTimelineService;
        // Not awaited: the constructor returns at once and Entries stays empty until the service
        // answers.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var timeline = await _healthTimelineService.GetTimelineAsync();
        Entries = timeline.Select(entry => new HealthTimelineRow(entry.TimestampUtc.ToLocalTime(), entry)).ToList();
    }
}
