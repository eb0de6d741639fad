/*
 * One drive's sizes; UsedPercent gives 0 for a zero total, and 100 bytes total with 25 free gives
 * 75.
 */
namespace IxriZo.ScanEngine.Models;

public class DriveInfoModel
{
    public required string Name { get; init; }

    public required string DriveFormat { get; init; }

    public long TotalSizeBytes { get; init; }

    public long FreeSpaceBytes { get; init; }

    public double UsedPercent => TotalSizeBytes == 0 ? 0 : (TotalSizeBytes - FreeSpaceBytes) * 100.0 / TotalSizeBytes;
}
