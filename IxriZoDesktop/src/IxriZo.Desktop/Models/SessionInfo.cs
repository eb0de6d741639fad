namespace IxriZo.Desktop.Models;

/// <summary>The signed-in session as the portal's token response carries it.</summary>
public record SessionInfo(string AccessToken, DateTime ExpiresAtUtc);
