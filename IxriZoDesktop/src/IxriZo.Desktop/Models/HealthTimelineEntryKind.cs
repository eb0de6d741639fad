/*
 * Tells whether a timeline entry came from a scan or a system event.
 */
namespace IxriZo.Desktop.Models;

public enum HealthTimelineEntryKind
{
    Scan,
    SystemEvent
}
