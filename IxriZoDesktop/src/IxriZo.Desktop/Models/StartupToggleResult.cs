/*
 * Outcome of a startup toggle; StartupManagerViewModel shows Message either way.
 */
namespace IxriZo.Desktop.Models;

public class StartupToggleResult
{
    public bool Succeeded { get; init; }

    public required string Message { get; init; }
}
