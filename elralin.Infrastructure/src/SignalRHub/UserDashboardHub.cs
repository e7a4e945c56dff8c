using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace elralin.Infrastructure.SignalRHub;

/// <summary>
/// Each signed-in connection joins "UserDashboardGroup", which is told when the user dashboard's figures change.
/// </summary>
[Authorize]
public class UserDashboardHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, "UserDashboardGroup");
        await base.OnConnectedAsync();
    }
}
