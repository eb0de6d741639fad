using System.ComponentModel;

namespace IxriZo.Desktop.Services.Interfaces;

/// <summary>Live readings shared by the dashboard; raises PropertyChanged as each poll lands.</summary>
public interface ITelemetryHub : INotifyPropertyChanged
{
    /// <summary>
    /// Values change as each poll lands; bind to them through PropertyChanged.
    /// </summary>
    double CpuUsagePercent { get; }

    double RamUsagePercent { get; }

    double RamUsedGb { get; }

    double RamTotalGb { get; }

    double StorageUsagePercent { get; }

    int PerformanceScore { get; }

    string PerformanceScoreLabel { get; }
}
