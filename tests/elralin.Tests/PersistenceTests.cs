/*
 * Checks two behaviours of DatabaseContext saves, using a fresh in-memory program. One test checks
 * that auditable entities get their timestamps stamped. The other checks that domain events raised
 * on an entity reach a MediatR notification handler only once, after the save.
 */
using MediatR;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;

namespace elralin.Tests;

public class PersistenceTests : IDisposable
{
    private readonly ProgramFactory _factory = new();

    public void Dispose() => _factory.Dispose();

    [Fact]
    public async Task Saving_an_auditable_entity_stamps_created_then_updated()
    {
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var team = new Team { Name = "Nurses" };

        context.Teams.Add(team);
        await context.SaveChangesAsync();
        // The first save sets CreatedAt and leaves UpdatedAt null, which marks it as an insert.
        Assert.NotEqual(default, team.CreatedAt);
        Assert.Null(team.UpdatedAt);

        team.Name = "Night nurses";
        await context.SaveChangesAsync();
        Assert.NotNull(team.UpdatedAt);
    }

    [Fact]
    public async Task A_raised_domain_event_reaches_its_handler_once_after_the_save()
    {
        var received = new List<Probe>();
        // The derived factory adds the probe handler as a singleton, so the handler writes into
        // this test's list.
        using var factory = _factory.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            services.AddSingleton<INotificationHandler<Probe>>(new ProbeHandler(received))));
        using var scope = factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var team = new Team { Name = "Front desk" };
        team.AddDomainEvent(new Probe(team.Id));

        context.Teams.Add(team);
        // Adding the entity to the context does not publish its events.
        Assert.Empty(received);
        await context.SaveChangesAsync();
        // A second save with no changes must not deliver the event again.
        await context.SaveChangesAsync();

        // Record equality compares TeamId, so this checks both that one event arrived and what it
        // held.
        Assert.Equal([new Probe(team.Id)], received);
    }

    public record Probe(Guid TeamId) : IDomainEvent;

    private sealed class ProbeHandler(List<Probe> received) : INotificationHandler<Probe>
    {
        public Task Handle(Probe notification, CancellationToken cancellationToken)
        {
            received.Add(notification);
            return Task.CompletedTask;
        }
    }
}
