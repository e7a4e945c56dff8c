/*
 * Holds the Entity Framework Core mapping for AssignedTraining; Configure sets nothing, so default
 * conventions alone decide the mapping.
 */
namespace elralin.Infrastructure.Data.Configurations;

using Microsoft.EntityFrameworkCore; 
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssignedTrainingConfiguration : IEntityTypeConfiguration<AssignedTraining>
{
    public void Configure(EntityTypeBuilder<AssignedTraining> builder)
    {
    }
}
