/*
 * Records for exchanging an email and password for an access token with a UTC expiry.
 */
namespace IxriZo.Contracts.Auth;

public record TokenRequest(string Email, string Password);
public record TokenResponse(string AccessToken, DateTime ExpiresAtUtc);
