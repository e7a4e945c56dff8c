/*
 * Maps Token rows: a required access and refresh string pair per user, with creation and expiry
 * times and an optional revocation time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class TokenMap : IEntityTypeConfiguration<Token>
{
    public void Configure(EntityTypeBuilder<Token> builder)
    {
        builder.ConfigureBaseEntity();

        builder.Property(token => token.UserId)
            .IsRequired();

        // Both token strings go into non-Unicode columns capped at 2048 characters.
        builder.Property(token => token.Access)
            .IsRequired()
            .HasMaxLength(2048)
            .IsUnicode(false)
            .HasComment("AccessToken");

        builder.Property(token => token.Refresh)
            .IsRequired()
            .HasMaxLength(2048)
            .IsUnicode(false)
            .HasComment("RefreshToken");

        builder.Property(token => token.CreatedAt)
            .IsRequired();

        builder.Property(token => token.ExpiresAt)
            .IsRequired();

        builder.Property(token => token.RevokedAt)
            .IsRequired(false);

        // No OnDelete is set, so EF Core's default for this required link applies and deleting a
        // user cascades to their tokens.
        builder.HasOne(token => token.User)
            .WithMany(usuario => usuario.Tokens)
            .HasForeignKey(token => token.UserId);
    }
}
