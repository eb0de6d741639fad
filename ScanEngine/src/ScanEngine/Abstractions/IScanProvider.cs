using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

/// <summary>
/// One check of a smart scan. The engine runs every registered provider in registration order.
/// </summary>
public interface IScanProvider
{
    /// <summary>
    /// Used as ProviderId on results and in failure log messages.
    /// </summary>
    string Id { get; }

    string DisplayName { get; }

    Task<ScanResult> RunAsync(CancellationToken cancellationToken = default);
}
