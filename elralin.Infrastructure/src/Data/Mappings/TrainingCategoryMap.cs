/*
 * Configures the Entity Framework Core mapping for the join entity that links trainings to
 * categories. Deleting a training also removes its links, while a category cannot be deleted as
 * long as links to it remain.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Infrastructure.Extensions;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.CategoryAggregate;

namespace elralin.Infrastructure.Data.Mappings;

public class TrainingCategoryMap : IEntityTypeConfiguration<TrainingCategory>
{
    public void Configure(EntityTypeBuilder<TrainingCategory> builder)
    {
        builder.ConfigureBaseEntity();

        // The composite key of both ids lets each training and category pair exist only once, so
        // adding the same pair twice fails.
        builder.HasKey(tc => new { tc.TrainingId, tc.CategoryId });

        builder.HasOne(tc => tc.Training)
            .WithMany(t => t.TrainingCategories)
            .HasForeignKey(tc => tc.TrainingId)
            .OnDelete(DeleteBehavior.Cascade);

        // Restrict makes deleting a category that still has any link fail until those links are
        // removed.
        builder.HasOne(tc => tc.Category)
            .WithMany(c => c.TrainingCategories)
            .HasForeignKey(tc => tc.CategoryId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.Property(tc => tc.CreatedAt)
            .IsRequired();

        builder.Property(tc => tc.UpdatedAt)
            .IsRequired(false);
    }
}
