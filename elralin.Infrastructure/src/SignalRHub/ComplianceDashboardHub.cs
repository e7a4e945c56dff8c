using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace elralin.Infrastructure.SignalRHub;

/// <summary>
/// Each signed-in connection joins "ComplianceDashboardGroup", which is told when the compliance dashboard's figures change.
/// </summary>
[Authorize]
public class ComplianceDashboardHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, "ComplianceDashboardGroup");
        await base.OnConnectedAsync();
    }
}
