/*
 * Immutable record pairing a provider identifier and display name with status and summary strings.
 */
namespace IxriZo.Contracts.Portal;

public record ScanResultSummaryDto(
    string ProviderId,
    string DisplayName,
    string Status,
    string Summary);
