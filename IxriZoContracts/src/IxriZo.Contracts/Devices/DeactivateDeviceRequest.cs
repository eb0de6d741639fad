/*
 * Immutable request record pairing a license key with a device identifier.
 */
namespace IxriZo.Contracts.Devices;

public record DeactivateDeviceRequest(string LicenseKey, Guid DeviceId);
