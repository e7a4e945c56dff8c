/*
 * Maps SecurityQuestion and seeds seven active questions, ordered by SortOrder 1 to 7, through
 * migrations; text is required and capped at 300 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class SecurityQuestionMap : IEntityTypeConfiguration<SecurityQuestion>
{
    public void Configure(EntityTypeBuilder<SecurityQuestion> builder)
    {
        builder.ConfigureBaseEntity();

        builder.Property(q => q.Text).IsRequired().HasMaxLength(300);
        builder.Property(q => q.IsActive).IsRequired();
        builder.Property(q => q.SortOrder).IsRequired();
        builder.Property(q => q.CreatedAt).IsRequired();

        // The seed timestamp is a constant rather than the current time, because HasData values
        // are compared between migrations and a changing value would make every new migration
        // update these rows.
        DateTime seedDate = new DateTime(2026, 5, 4, 0, 0, 0, DateTimeKind.Utc);

        // Anonymous objects set properties by name, including IsDeleted, which this method does
        // not configure; fixed Ids let EF match the same rows in later migrations, and changing an
        // Id becomes a delete plus an insert.
        builder.HasData(
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000001"), Text = "What was the name of your first school teacher?", SortOrder = 1, IsActive = true, CreatedAt = seedDate, IsDeleted = false },
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000002"), Text = "What is a nickname only your close family uses for you?", SortOrder = 2, IsActive = true, CreatedAt = seedDate, IsDeleted = false },
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000003"), Text = "What is the name of a place you visited that is memorable to you?", SortOrder = 3, IsActive = true, CreatedAt = seedDate, IsDeleted = false },
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000004"), Text = "What was the name of your childhood best friend?", SortOrder = 4, IsActive = true, CreatedAt = seedDate, IsDeleted = false },
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000005"), Text = "What is a hobby you had as a child that you no longer pursue?", SortOrder = 5, IsActive = true, CreatedAt = seedDate, IsDeleted = false },
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000006"), Text = "What is the name of a street you remember from your childhood (not current)?", SortOrder = 6, IsActive = true, CreatedAt = seedDate, IsDeleted = false },
            new { Id = Guid.Parse("a1f1c5e0-0001-4000-8000-000000000007"), Text = "What was your favorite subject in school?", SortOrder = 7, IsActive = true, CreatedAt = seedDate, IsDeleted = false }
        );
    }
}
