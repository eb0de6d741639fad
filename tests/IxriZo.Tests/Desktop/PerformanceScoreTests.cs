using IxriZo.Desktop.Services;

namespace IxriZo.Tests.Desktop;

public class PerformanceScoreTests
{
    [Fact]
    public void PerformanceScore_PenalisesLoadAboveEachThreshold()
    {
        // At 50 CPU, 60 RAM and 80 storage nothing is taken off; unknown protection (null) costs
        // nothing, like on.
        Assert.Equal(100, TelemetryHub.CalculatePerformanceScore(50, 60, 80, 0, realTimeProtectionOn: null));
        Assert.Equal(100, TelemetryHub.CalculatePerformanceScore(50, 60, 80, 0, realTimeProtectionOn: true));
        // CPU 10, RAM 12.5, storage 10, five startup entries 7.5, real-time protection off 10.
        Assert.Equal(50, TelemetryHub.CalculatePerformanceScore(70, 80, 90, 5, realTimeProtectionOn: false));
    }

    [Fact]
    public void PerformanceScore_CapsEachPenalty()
    {
        // CPU 25, RAM 25, storage 20, startup 15, real-time protection off 10.
        Assert.Equal(5, TelemetryHub.CalculatePerformanceScore(100, 100, 100, 50, realTimeProtectionOn: false));
    }
}
