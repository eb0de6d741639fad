/*
 * Immutable record carrying device and license details; ProductCode is optional and defaults to
 * null when omitted.
 */
namespace IxriZo.Contracts.Devices;

public record RegisterDeviceRequest(
    string LicenseKey,
    string MachineId,
    string DeviceName,
    string OperatingSystem,
    string WindowsVersion,
    string AppVersion,
    string? ProductCode = null
);
