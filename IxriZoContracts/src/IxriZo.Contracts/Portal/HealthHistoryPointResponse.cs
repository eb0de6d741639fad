/*
 * Pairs a completion timestamp with an integer health score, compared by value.
 */
using System;

namespace IxriZo.Contracts.Portal;

public record HealthHistoryPointResponse(DateTime CompletedAtUtc, int HealthScore);
