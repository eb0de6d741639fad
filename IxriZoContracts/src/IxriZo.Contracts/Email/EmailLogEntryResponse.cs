namespace IxriZo.Contracts.Email;

/// <summary>Response record for an email log entry.</summary>
/// <param name="Id">Log entry identifier.</param>
/// <param name="ToEmail">Recipient email address.</param>
/// <param name="EventType">Event type identifier.</param>
/// <param name="Subject">Email subject.</param>
/// <param name="Status">Delivery status string.</param>
/// <param name="SentAtUtc">UTC timestamp.</param>
/// <param name="ErrorMessage">Error details, if any.</param>
public record EmailLogEntryResponse(
    Guid Id,
    string ToEmail,
    string EventType,
    string Subject,
    string Status,
    DateTime SentAtUtc,
    string? ErrorMessage);
