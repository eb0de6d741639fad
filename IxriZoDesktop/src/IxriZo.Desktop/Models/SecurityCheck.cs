/*
 * One named check with a ScanStatus and a one-sentence summary for display.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.Desktop.Models;

public class SecurityCheck
{
    public required string Name { get; init; }

    public ScanStatus Status { get; init; }

    public required string Summary { get; init; }
}
