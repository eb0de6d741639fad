/*
 * Immutable record shapes for license administration: a request to issue a license, the response
 * to issuing one, and summary and detail views of a license.
 */
namespace IxriZo.Contracts.Licensing;

// --- Request types ---

public record IssueLicenseRequest(
    Guid CustomerId,
    string PlanType,
    int MaxDevices,
    DateTime? ExpiresAt);

// --- Response types ---

public record IssueLicenseResponse(
    Guid LicenseId,
    string LicenseKey,
    string PlanType,
    int MaxDevices,
    DateTime IssuedAt,
    DateTime? ExpiresAt);

/// <summary>
/// Unlike the issue response, this carries only a key prefix, not the full key.
/// </summary>
public record LicenseSummaryResponse(
    Guid LicenseId,
    string LicenseKeyPrefix,
    string PlanType,
    int MaxDevices,
    string Status,
    DateTime IssuedAt,
    DateTime? ExpiresAt);

/// <summary>
/// Extends the summary with the customer, revocation time and assigned devices.
/// </summary>
public record LicenseDetailResponse(
    Guid LicenseId,
    string LicenseKeyPrefix,
    Guid CustomerId,
    string PlanType,
    int MaxDevices,
    string Status,
    DateTime IssuedAt,
    DateTime? ExpiresAt,
    DateTime? RevokedAt,
    IReadOnlyList<DeviceAssignmentResponse> AssignedDevices);

/// <summary>
/// One entry in a detail response's AssignedDevices list.
/// </summary>
public record DeviceAssignmentResponse(
    Guid DeviceId,
    string DeviceName,
    DateTime LastSeenAt);
