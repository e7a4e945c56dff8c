/*
 * Runs only after SaveChanges has completed. It collects the events of tracked IHasDomainEvents
 * entities, clears them, and then publishes them one by one in order.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using elralin.Domain.Interfaces;

namespace elralin.Infrastructure.Persistence.Interceptors;

/// <summary>
/// After a save succeeds, publishes through MediatR the domain events that the saved entities
/// raised, and clears them so that each is published once.
/// </summary>
public sealed class PublishDomainEventsInterceptor(IPublisher publisher) : SaveChangesInterceptor
{
    public override async ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result,
        CancellationToken cancellationToken = default)
    {
        // Publishes before calling the base, so the save result is returned only after every
        // handler has finished.
        await PublishAsync(eventData.Context, cancellationToken);
        return await base.SavedChangesAsync(eventData, result, cancellationToken);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        // The synchronous save path blocks on the asynchronous publish.
        PublishAsync(eventData.Context, CancellationToken.None).GetAwaiter().GetResult();
        return base.SavedChanges(eventData, result);
    }

    private async Task PublishAsync(DbContext? context, CancellationToken cancellationToken)
    {
        if (context is null) return;

        var entities = context.ChangeTracker.Entries<IHasDomainEvents>()
            .Select(entry => entry.Entity)
            .Where(entity => entity.DomainEvents.Count != 0)
            .ToList();

        // Events are copied and cleared before any handler runs. A handler that saves again
        // therefore finds none left to republish. If a handler throws, the events not yet
        // published are already cleared.
        var domainEvents = entities.SelectMany(entity => entity.DomainEvents).ToList();
        entities.ForEach(entity => entity.ClearDomainEvents());

        foreach (var domainEvent in domainEvents)
            await publisher.Publish(domainEvent, cancellationToken);
    }
}
