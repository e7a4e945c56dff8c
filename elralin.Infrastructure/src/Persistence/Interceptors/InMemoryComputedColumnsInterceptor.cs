using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;

namespace elralin.Infrastructure.Persistence.Interceptors;

/// <summary>
/// The in-memory database computes no SQL: before each save this fills the computed columns of
/// DatabaseContext (Training.StatusString, AssignedTraining.ProgressStatusString) with the text
/// SQL Server's CAST would give of their string-stored enum.
/// </summary>
public sealed class InMemoryComputedColumnsInterceptor : SaveChangesInterceptor
{
    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        Compute(eventData.Context);
        return base.SavingChanges(eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData,
        InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Compute(eventData.Context);
        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    private static void Compute(DbContext? context)
    {
        if (context is null) return;

        foreach (var entry in context.ChangeTracker.Entries<Training>().Where(e => e.State is EntityState.Added or EntityState.Modified))
        {
            entry.Entity.StatusString = entry.Entity.Status.ToString();
        }

        foreach (var entry in context.ChangeTracker.Entries<AssignedTraining>().Where(e => e.State is EntityState.Added or EntityState.Modified))
        {
            entry.Entity.ProgressStatusString = entry.Entity.ProgressStatus.ToString();
        }
    }
}
