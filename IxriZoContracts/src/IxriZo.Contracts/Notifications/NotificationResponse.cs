/*
 * Immutable record for one customer notification; ReadAtUtc and both related-entity fields may be
 * null.
 */
namespace IxriZo.Contracts.Notifications;

public record NotificationResponse(
    Guid     Id,
    Guid     CustomerId,
    string   Type,
    string   Title,
    string   Body,
    DateTime CreatedAtUtc,
    DateTime? ReadAtUtc,
    string?  RelatedEntityType,
    string?  RelatedEntityId);
