/*
 * Immutable record that pairs a license key and a machine identifier with the app and Windows
 * versions.
 */
namespace IxriZo.Contracts.Devices;

public record HeartbeatRequest(
    string LicenseKey,
    string MachineId,
    string AppVersion,
    string WindowsVersion
);
