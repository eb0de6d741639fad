/*
 * Bytes in the user and Windows temp folders; TotalGb divides their sum by 1024 three times.
 */
namespace IxriZo.ScanEngine.Models;

public class TemporaryFilesReportModel
{
    public long UserTempBytes { get; init; }

    public long WindowsTempBytes { get; init; }

    public double TotalGb => (UserTempBytes + WindowsTempBytes) / 1024.0 / 1024.0 / 1024.0;
}
