using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Data.Repositories.Common;
using elralin.Infrastructure.SignalRHub;
using Microsoft.AspNetCore.SignalR;

namespace elralin.Infrastructure.Data.Repositories;

/// <summary>
/// The dashboard repository the build can hold: DashboardRepository.cs (left out) reads service
/// provider data the model does not have. This keeps its live-update signal; the figures stay at
/// their defaults, as DashboardRepository gives for an organisation with no service providers.
/// </summary>
public class DashboardNotificationRepository(DatabaseContext context, IHubContext<DashboardHub> hub)
    : EfRepository<User>(context), IDashboardRepository
{
    public Task<DashboardKPI_Dto> GetDashboardDataAsync(Guid parentId) => Task.FromResult(new DashboardKPI_Dto());

    public async Task NotifyDashboardUpdateAsync()
    {
        // The group and event names must match the hub's group membership and the client-side
        // handler, or the signal reaches no one.
        await hub.Clients.Group("DashboardGroup").SendAsync("DashboardUpdated");
    }
}
