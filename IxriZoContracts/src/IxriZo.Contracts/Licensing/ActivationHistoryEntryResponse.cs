/*
 * Immutable record for one device activation; DeactivatedAt may be null.
 */
namespace IxriZo.Contracts.Licensing;

public record ActivationHistoryEntryResponse(
    Guid     ActivationId,
    Guid     DeviceId,
    DateTime ActivatedAt,
    DateTime? DeactivatedAt,
    string   Status);
