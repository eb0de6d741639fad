/*
 * Immutable reply record with a success flag, an optional reason and an optional scan identifier.
 */
namespace IxriZo.Contracts.Portal;

public record SubmitScanResponse(
    bool    Success,
    string? Reason,
    Guid?   ScanId);
