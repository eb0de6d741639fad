/*
 * Immutable validation result; CustomerDisplayName, IssuedAt and ProductCode default to null, so
 * constructor calls may leave them out.
 */
namespace IxriZo.Contracts.Licensing;

public record ValidateLicenseResponse(
    bool IsValid,
    string Reason,
    Guid? LicenseId,
    string? PlanType,
    int MaxDevices,
    int ActiveDeviceCount,
    DateTime? ExpiresAt,
    string? CustomerDisplayName = null,
    DateTime? IssuedAt = null,
    string? ProductCode = null);
