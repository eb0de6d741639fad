/*
 * Immutable request record whose only value is a new customer identifier.
 */
namespace IxriZo.Contracts.Licensing;

public record TransferLicenseRequest(Guid NewCustomerId);
