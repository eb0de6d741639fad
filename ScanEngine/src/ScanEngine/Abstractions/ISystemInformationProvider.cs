/*
 * Scan check that can also return the machine's system details as one model.
 */
using IxriZo.ScanEngine.Models;

namespace IxriZo.ScanEngine.Abstractions;

public interface ISystemInformationProvider : IScanProvider
{
    Task<SystemInfoModel> GetSystemInfoAsync(CancellationToken cancellationToken = default);
}
