using Microsoft.AspNetCore.SignalR;
using elralin.Application.Interfaces;
using elralin.Infrastructure.SignalRHub;

namespace elralin.PublicApi.Services;

/// <summary>
/// Tells the user's open connections, through the notifications hub, that the session has ended.
/// </summary>
public sealed class HubSessionNotifier(IHubContext<NotificationsHub> hubContext) : IHubSessionNotifier
{
    public Task NotifySessionEndedAsync(Guid userId) =>
        hubContext.Clients.Group($"user:{userId}").SendAsync("SessionEnded", new { userId });
}
