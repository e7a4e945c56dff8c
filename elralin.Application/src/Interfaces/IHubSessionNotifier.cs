using System;

namespace elralin.Application.Interfaces;

/// <summary>
/// Application-level abstraction for real-time hub event delivery.
/// Allows services in Application to notify connected clients without
/// taking a direct dependency on SignalR or Persistence.
/// </summary>
public interface IHubSessionNotifier
{
    /// <summary>
    /// Takes a user id and returns a plain Task, with no result to inspect.
    /// </summary>
    Task NotifySessionEndedAsync(Guid userId);
}
