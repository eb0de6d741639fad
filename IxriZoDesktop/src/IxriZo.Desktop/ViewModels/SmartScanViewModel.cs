/*
 * Runs a full scan on command and exposes the report's health score and its list of results.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Models;

namespace IxriZo.Desktop.ViewModels;

public partial class SmartScanViewModel : ObservableObject
{
    private readonly IScanEngine _scanEngine;

    [ObservableProperty] private int? healthScore;

    public ObservableCollection<ScanResult> Results { get; } = new();

    public SmartScanViewModel(IScanEngine scanEngine)
    {
        _scanEngine = scanEngine;
    }

    [RelayCommand]
    private async Task ScanAsync()
    {
        Results.Clear();
        // HealthScore returns to null during the scan, so no stale score shows while results are
        // cleared.
        HealthScore = null;

        var report = await _scanEngine.RunScanAsync();
        // If RunScanAsync throws, Results stays cleared and HealthScore stays null.
        HealthScore = report.HealthScore;
        foreach (var result in report.Results)
        {
            Results.Add(result);
        }
    }
}
