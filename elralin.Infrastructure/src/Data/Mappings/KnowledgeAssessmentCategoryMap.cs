/*
 * Maps the join row that links an Assessment to a Category, keyed by the pair of their ids so each
 * pairing can exist only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Infrastructure.Extensions;

namespace elralin.Infrastructure.Data.Mappings;

public class KnowledgeAssessmentCategoryMap : IEntityTypeConfiguration<KnowledgeAssessmentCategory>
{
    public void Configure(EntityTypeBuilder<KnowledgeAssessmentCategory> builder)
    {
        builder.ConfigureBaseEntity();

        builder.HasKey(kac => new { kac.AssessmentId, kac.CategoryId });

        // Deleting an assessment removes its link rows with it.
        builder.HasOne<Assessment>(kac => kac.Assessment)
            .WithMany(a => a.KnowledgeAssessmentCategories)
            .HasForeignKey(kac => kac.AssessmentId)
            .OnDelete(DeleteBehavior.Cascade);

        // Restrict here means a category cannot be deleted while any assessment still links to it;
        // its links must go first.
        builder.HasOne<Category>(kac => kac.Category)
            .WithMany(c => c.KnowledgeAssessmentCategories)
            .HasForeignKey(kac => kac.CategoryId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.Property(kac => kac.CreatedAt).IsRequired();
        builder.Property(kac => kac.UpdatedAt).IsRequired(false);
    }
}
