/*
 * Stamps audit times in both the synchronous and asynchronous save paths. The stamping runs before
 * the base interceptor, so the timestamps are part of the same save.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Persistence.Interceptors;

/// <summary>
/// Stamps CreatedAt on added auditable entities and UpdatedAt on modified ones, as they are
/// saved.
/// </summary>
public sealed class CreateOrUpdateAuditableEntitiesInterceptor(IDateTimeService dateTimeService) : SaveChangesInterceptor
{
    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        Stamp(eventData.Context);
        return base.SavingChanges(eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData,
        InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Stamp(eventData.Context);
        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    private void Stamp(DbContext? context)
    {
        // Without a context there are no tracked entries to stamp.
        if (context is null) return;

        foreach (var entry in context.ChangeTracker.Entries<IAuditableEntity>())
        {
            // CreatedAt is set only while it is still default, so a value the caller set is kept.
            // Added entries never get UpdatedAt, and entries in other states are left alone.
            if (entry.State == EntityState.Added && entry.Entity.CreatedAt == default)
                entry.Entity.CreatedAt = dateTimeService.Now;
            else if (entry.State == EntityState.Modified)
                entry.Entity.UpdatedAt = dateTimeService.Now;
        }
    }
}
