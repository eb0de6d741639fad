/*
 * Outcome of one check; Details holds optional name/value pairs and is empty unless a provider
 * sets it.
 */
namespace IxriZo.ScanEngine.Models;

public class ScanResult
{
    public required string ProviderId { get; init; }

    public required string DisplayName { get; init; }

    public required ScanStatus Status { get; init; }

    public required string Summary { get; init; }

    public IReadOnlyDictionary<string, string> Details { get; init; } = new Dictionary<string, string>();
}
