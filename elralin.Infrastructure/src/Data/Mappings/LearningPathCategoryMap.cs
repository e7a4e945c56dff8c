/*
 * Maps the join row between a LearningPath and a Category, keyed on both ids together, so a path
 * lists a given category at most once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class LearningPathCategoryMap : IEntityTypeConfiguration<LearningPathCategory>
{
    public void Configure(EntityTypeBuilder<LearningPathCategory> builder)
    {
        builder.ConfigureBaseEntity();

        builder.HasKey(lpc => new { lpc.LearningPathId, lpc.CategoryId });

        // Removing a learning path cascades to its category links.
        builder.HasOne<LearningPath>(lpc => lpc.LearningPath)
            .WithMany(lp => lp.LearningPathCategories)
            .HasForeignKey(lpc => lpc.LearningPathId)
            .OnDelete(DeleteBehavior.Cascade);

        // A category still linked to any path cannot be deleted, because this side is Restrict
        // rather than Cascade.
        builder.HasOne<Category>(lpc => lpc.Category)
            .WithMany(c => c.LearningPathCategories)
            .HasForeignKey(lpc => lpc.CategoryId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.Property(lpc => lpc.CreatedAt).IsRequired();
        builder.Property(lpc => lpc.UpdatedAt).IsRequired(false);
    }
}
