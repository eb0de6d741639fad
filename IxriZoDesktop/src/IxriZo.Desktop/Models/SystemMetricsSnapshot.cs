/*
 * One CPU and memory reading; the Has flags say whether each value was actually read.
 */
namespace IxriZo.Desktop.Models;

public class SystemMetricsSnapshot
{
    public double CpuUsagePercent { get; init; }

    public bool HasCpuReading { get; init; }

    public bool HasMemoryReading { get; init; }

    public double RamUsedGb { get; init; }

    public double RamTotalGb { get; init; }

    public double RamUsagePercent { get; init; }
}
