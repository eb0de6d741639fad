/*
 * Severity of one check result; only Warning and Critical lower the health score.
 */
namespace IxriZo.ScanEngine.Models;

public enum ScanStatus
{
    Info,
    Healthy,
    Warning,
    Critical,
    Error
}
