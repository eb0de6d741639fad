/*
 * Describes one completed scan with its device, score, time and read-only result summaries.
 */
using System;
using System.Collections.Generic;

namespace IxriZo.Contracts.Portal;

public record ScanHistoryEntryResponse(
    Guid Id,
    Guid DeviceId,
    int HealthScore,
    DateTime CompletedAtUtc,
    IReadOnlyList<ScanResultSummaryDto> Results);
