/*
 * Configures the Entity Framework Core mapping for the security question entries each user keeps.
 * A user's entries are deleted along with that user, and an entry may optionally point at a
 * catalogue question. Each entry stores a non-Unicode answer hash of up to 200 characters and is
 * indexed by user id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class UserSecurityQuestionMap : IEntityTypeConfiguration<UserSecurityQuestion>
{
    public void Configure(EntityTypeBuilder<UserSecurityQuestion> builder)
    {
        builder.ConfigureBaseEntity();

        builder.Property(q => q.UserId)
            .IsRequired();

        // No IsRequired call is made here, so whether this column allows null follows the
        // property's CLR type. Only its length is capped, at 300 characters.
        builder.Property(q => q.CustomQuestionText)
            .HasMaxLength(300);

        builder.Property(q => q.AnswerHash)
            .IsRequired()
            .IsUnicode(false)
            .HasMaxLength(200);

        builder.Property(q => q.SortOrder)
            .IsRequired();

        builder.Property(q => q.CreatedAt)
            .IsRequired();

        // Cascade means deleting a user also deletes all of that user's security question rows.
        builder.HasOne(q => q.User)
            .WithMany(u => u.SecurityQuestions)
            .HasForeignKey(q => q.UserId)
            .OnDelete(DeleteBehavior.Cascade);

        // Si HAY FK hacia catálogo, conviene NO cascade (para no borrar usuarios por error)
        builder.HasOne(q => q.SecurityQuestion)
            .WithMany()
            .HasForeignKey(q => q.SecurityQuestionId)
            .OnDelete(DeleteBehavior.Restrict)
            .IsRequired(false);

        // This index is not unique, so one user can have several entries, which SortOrder orders.
        // It only speeds up looking up entries by user.
        builder.HasIndex(q => q.UserId);
    }
}
