/*
 * Immutable positional record describing one device: its name, software versions, first and last
 * seen times, and status.
 */
namespace IxriZo.Contracts.Devices;

public record DeviceSummaryResponse(
    Guid DeviceId,
    string DeviceName,
    string OperatingSystem,
    string WindowsVersion,
    string AppVersion,
    DateTime FirstSeenAt,
    DateTime LastSeenAt,
    string Status
);
