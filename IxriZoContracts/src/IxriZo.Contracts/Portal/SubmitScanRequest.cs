/*
 * Immutable request record that bundles license key, machine identifier, health score, completion
 * time and a read-only list of result summaries.
 */
namespace IxriZo.Contracts.Portal;

public record SubmitScanRequest(
    string       LicenseKey,
    string       MachineId,
    int          HealthScore,
    DateTime     CompletedAtUtc,
    IReadOnlyList<ScanResultSummaryDto> Results);
