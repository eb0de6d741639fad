/*
 * One startup entry; StartupManagerViewModel reads IsEnabled to choose between disabling and
 * enabling it.
 */
namespace IxriZo.Desktop.Models;

public class ManagedStartupItem
{
    public required string Name { get; init; }

    public required string Command { get; init; }

    public required string SourceLabel { get; init; }

    public StartupSourceKind SourceKind { get; init; }

    public bool IsEnabled { get; init; }

    public bool RequiresElevation { get; init; }
}
