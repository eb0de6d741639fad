/*
 * Immutable positional record for one activation tied to a license; DeactivatedAt is nullable,
 * while ActivatedAt is not.
 */
namespace IxriZo.Contracts.Devices;

public record DeviceHistoryEntryResponse(
    Guid ActivationId,
    Guid LicenseId,
    DateTime ActivatedAt,
    DateTime? DeactivatedAt,
    string Status
);
