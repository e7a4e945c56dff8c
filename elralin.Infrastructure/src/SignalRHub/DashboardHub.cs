using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace elralin.Infrastructure.SignalRHub;

/// <summary>
/// Each signed-in connection joins "DashboardGroup", which is told when the admin dashboard's figures change.
/// </summary>
[Authorize]
public class DashboardHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, "DashboardGroup");
        await base.OnConnectedAsync();
    }
}
