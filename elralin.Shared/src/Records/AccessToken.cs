namespace elralin.Shared.Records;

/// <summary>
/// A signed access token with the times it was made and expires (UTC).
/// </summary>
public record AccessToken(string Token, DateTime CreatedAt, DateTime ExpiresAt);
