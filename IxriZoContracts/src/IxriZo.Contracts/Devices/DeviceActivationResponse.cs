/*
 * Immutable result record: a success flag and reason, plus nullable identifiers.
 */
namespace IxriZo.Contracts.Devices;

public record DeviceActivationResponse(
    bool Success,
    string Reason,
    Guid? DeviceId,
    Guid? ActivationId);
