/*
 * An access and refresh token pair issued for a user; after construction only the revocation date
 * can change, and a token is valid while it is unexpired and not revoked.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.UserAggregate;

public class Token : BaseEntity
{
    public Guid UserId { get; private init; }
    public string Access { get; private init; }

    [Column(TypeName = "nvarchar(100)")]
    public TokenTypeEnum TokenType { get; private init; }

    public DateTime CreatedAt { get; private init; }
    public DateTime ExpiresAt { get; private init; }
    public DateTime? RevokedAt { get; private set; }
    public string Refresh { get; private init; } = string.Empty;

    public User User { get; private init; }
    public bool IsRevoked => RevokedAt.HasValue;

    public Token(string access, string refresh, DateTime createdAt, DateTime expiresAt,
        TokenTypeEnum tokenType = TokenTypeEnum.Login)
    {
        Access = access;
        Refresh = refresh;
        CreatedAt = createdAt;
        ExpiresAt = expiresAt;
        TokenType = tokenType;
    }

    public Token()
    {
    }

    /// <summary>
    /// Expiry is inclusive: a token whose ExpiresAt equals the injected clock's Now still counts as
    /// valid.
    /// </summary>
    public bool IsValid(IDateTimeService dateTimeService) => ExpiresAt >= dateTimeService.Now && !IsRevoked;

    public void Revoke(DateTime revocationDate)
    {
        // Only the first revocation date is kept; later calls leave RevokedAt unchanged.
        if (!IsRevoked)
        {
            RevokedAt = revocationDate;
        }
    }
}
