/*
 * Describes a refund request; license, review time and reviewer are nullable, and status is free
 * text.
 */
using System;

namespace IxriZo.Contracts.Refunds;

public record RefundRequestResponse(
    Guid Id,
    Guid CustomerId,
    Guid? LicenseId,
    string Reason,
    string Status,
    DateTime RequestedAtUtc,
    DateTime? ReviewedAtUtc,
    Guid? ReviewedByUserId,
    string AdminNotes);
