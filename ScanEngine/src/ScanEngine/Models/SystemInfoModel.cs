/*
 * Snapshot of the machine's Windows version, processor, memory, graphics card, motherboard, BIOS
 * and drives. WindowsBuildNumber is text; the version check parses it as a number and treats an
 * unparseable value as unknown.
 */
namespace IxriZo.ScanEngine.Models;

public class SystemInfoModel
{
    public required string WindowsProductName { get; init; }

    public required string WindowsDisplayVersion { get; init; }

    public required string WindowsBuildNumber { get; init; }

    public required string ProcessorName { get; init; }

    public int LogicalProcessorCount { get; init; }

    public double TotalPhysicalMemoryGb { get; init; }

    public required string GraphicsCardName { get; init; }

    public required string MotherboardManufacturer { get; init; }

    public required string MotherboardProduct { get; init; }

    public required string BiosManufacturer { get; init; }

    public required string BiosVersion { get; init; }

    public required IReadOnlyList<DriveInfoModel> Drives { get; init; }
}
