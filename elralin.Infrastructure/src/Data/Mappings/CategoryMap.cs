/*
 * Configures how EF Core stores Category: base-entity settings, a required name of up to 200
 * characters, and two links to User, for creator and owner, with the owner key indexed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class CategoryMap : IEntityTypeConfiguration<Category>
{
    public void Configure(EntityTypeBuilder<Category> builder)
    {
        builder.ConfigureBaseEntity();

        builder.Property(c => c.Name).IsRequired().HasMaxLength(200);
        builder.Property(c => c.CreatedAt).IsRequired();
        builder.Property(c => c.UpdatedAt).IsRequired(false);

        // Both User links use Restrict, so deleting a user fails while any category still points
        // at them.
        builder.HasOne<User>(c => c.CreatedBy)
            .WithMany()
            .HasForeignKey(c => c.CreatedById)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne<User>(c => c.User)
            .WithMany()
            .HasForeignKey(c => c.UserId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasIndex(c => c.UserId);
    }
}
