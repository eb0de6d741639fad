/*
 * Returns named security checks; SecurityStatusService yields a single Defender check.
 */
using IxriZo.Desktop.Models;

namespace IxriZo.Desktop.Services.Interfaces;

public interface ISecurityStatusService
{
    Task<IReadOnlyList<SecurityCheck>> GetChecksAsync(CancellationToken cancellationToken = default);
}
