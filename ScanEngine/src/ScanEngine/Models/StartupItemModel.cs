/*
 * One startup entry with its name, command and source.
 */
namespace IxriZo.ScanEngine.Models;

public class StartupItemModel
{
    public required string Name { get; init; }

    public required string Command { get; init; }

    public required string Source { get; init; }
}
