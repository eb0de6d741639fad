/*
 * Records one status change of a refund request; the changing user may be absent.
 */
using System;

namespace IxriZo.Contracts.Refunds;

public record RefundHistoryEntryResponse(
    Guid Id,
    Guid RefundRequestId,
    string Status,
    DateTime ChangedAtUtc,
    Guid? ChangedByUserId,
    string Notes);
