/*
 * Configures the Entity Framework Core mapping for users. The email value object is stored in the
 * user's own table, credential and lockout fields get their column rules, and the Tokens
 * navigation is read and written through its backing field.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class UserMap : IEntityTypeConfiguration<User>
{
    public void Configure(EntityTypeBuilder<User> builder)
    {
        builder.ConfigureBaseEntity();
        
        // OwnsOne puts the owned Address into the user row under the column name Email. That
        // column is required, non-Unicode and limited to 100 characters, so no separate table is
        // created.
        builder.OwnsOne(user => user.Email, ownedNav =>
        {
            ownedNav
                .Property(email => email.Address)
                .HasColumnName("Email")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(100);
        });
        
        builder
            .Property(user => user.HashedPassword)
            .IsUnicode(false)
            .HasMaxLength(100);
        
        builder
            .Property(user => user.LastAccessAt)
            .IsRequired(false);
        
        builder
            .Property(user => user.LockExpiresAt)
            .IsRequired(false);

        builder.Property(user => user.AccessFailuresCount)
            .IsRequired();
        
        // Field access makes EF load and track tokens through the backing field instead of the
        // property, so the property does not need a setter.
        builder.Navigation(user => user.Tokens)
            .UsePropertyAccessMode(PropertyAccessMode.Field);
    }
}
