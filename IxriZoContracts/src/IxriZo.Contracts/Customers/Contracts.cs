/*
 * Two read-only views of a customer account, where the profile carries the summary's fields plus
 * the account's role names.
 */
namespace IxriZo.Contracts.Customers;

public record CustomerSummaryResponse(Guid CustomerId, string Email, string FullName, bool EmailConfirmed, bool IsSuspended, string SubscriptionStatus, DateTime CreatedAt);
/// <summary>
/// SubscriptionStatus is a plain string, so its type does not restrict which values it can hold.
/// </summary>
public record CustomerProfileResponse(Guid CustomerId, string Email, string FullName, bool EmailConfirmed, bool IsSuspended, IReadOnlyList<string> Roles, string SubscriptionStatus, DateTime CreatedAt);
