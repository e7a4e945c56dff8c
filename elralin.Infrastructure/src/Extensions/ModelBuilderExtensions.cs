using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using elralin.Domain.Entities;

namespace elralin.Infrastructure.Extensions;

/// <summary>
/// Model conventions shared by the entity configurations.
/// </summary>
public static class ModelBuilderExtensions
{
    /// <summary>
    /// Keys the entity by its Id, which the entity assigns itself, and keeps its domain events out
    /// of the model.
    /// </summary>
    public static EntityTypeBuilder<TEntity> ConfigureBaseEntity<TEntity>(this EntityTypeBuilder<TEntity> builder)
        where TEntity : BaseEntity
    {
        builder.HasKey(entity => entity.Id);
        builder.Property(entity => entity.Id).ValueGeneratedNever();
        builder.Ignore(entity => entity.DomainEvents);

        return builder;
    }

    /// <summary>
    /// Turns every cascading delete that the conventions set up into Restrict, except for owned
    /// types, so that deleting a row never removes other rows unless a configuration says so.
    /// </summary>
    public static ModelBuilder RemoveCascadeDeleteConvention(this ModelBuilder modelBuilder)
    {
        var foreignKeys = modelBuilder.Model.GetEntityTypes()
            .SelectMany(entityType => entityType.GetForeignKeys())
            .Where(foreignKey => !foreignKey.IsOwnership && foreignKey.DeleteBehavior == DeleteBehavior.Cascade);

        foreach (var foreignKey in foreignKeys)
            foreignKey.DeleteBehavior = DeleteBehavior.Restrict;

        return modelBuilder;
    }
}
