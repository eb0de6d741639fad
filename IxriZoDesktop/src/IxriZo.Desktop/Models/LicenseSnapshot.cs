namespace IxriZo.Desktop.Models;

/// <summary>What the last licence validation said, kept for display across restarts.</summary>
public record LicenseSnapshot(string? PlanType, DateTime? ExpiresAt, string? CustomerDisplayName);
