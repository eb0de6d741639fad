/*
 * Immutable request record; ProductCode is optional and defaults to null when omitted.
 */
namespace IxriZo.Contracts.Licensing;

public record ValidateLicenseRequest(string LicenseKey, string? ProductCode = null);
