/*
 * Revokes every unrevoked, unexpired token of each user whose local clock reads the 00:00 hour,
 * checking once per hour. StartAsync starts a timer aligned to the next UTC hour boundary. Each
 * tick opens a DI scope and loads users that have no parent, plus active sub-users, skipping
 * deleted ones. It picks each user's timezone from their own setting, then the parent's setting,
 * then a Pacific default, and revokes that user's tokens in the matching hour. A flag makes a tick
 * return early while the previous one is still running, StopAsync halts the timer, and Dispose
 * releases it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.BackgroundServices;

/// <summary>
/// Background service that terminates active user sessions at midnight (00:00) daily,
/// based on the holding company's timezone and each user's timezone.
/// </summary>
public class SessionTerminationBackgroundService : IHostedService, IDisposable
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SessionTerminationBackgroundService> _logger;
    private Timer? _timer;
    /// <summary>
    /// Set at the start of a tick and cleared in the finally block, so a tick that fires while the
    /// previous one is still running returns at once.
    /// </summary>
    private bool _isProcessing;

    public SessionTerminationBackgroundService(
        IServiceScopeFactory serviceScopeFactory,
        ILogger<SessionTerminationBackgroundService> logger)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Session Termination Background Service is starting.");

        // Align the first run to the start of the next hour so the midnight check can match
        var now = DateTime.UtcNow;
        // Example: at 10:45:30 UTC the due time is 60m − 45m30s = 14m30s, so the first tick lands
        // at about 11:00. Milliseconds are ignored, so the tick can fall slightly past the
        // boundary.
        var dueTime = TimeSpan.FromHours(1) - new TimeSpan(0, now.Minute, now.Second);

        // Run every 1 hour
        _timer = new Timer(
            TerminateSessionsAtMidnight,
            null,
            dueTime,
            TimeSpan.FromHours(1));

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Session Termination Background Service is stopping.");
        // Only future callbacks are suppressed; a tick that is already running goes on to
        // completion.
        _timer?.Change(Timeout.Infinite, 0);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if current time is backend time 00:00 (midnight) in user's timezone and terminates sessions.
    /// Uses DateTime.UtcNow (the backend time) to determine when to run the process.
    /// </summary>
    private async void TerminateSessionsAtMidnight(object? state)
    {
        if (_isProcessing)
        {
            _logger.LogWarning("Session termination processing is already in progress. Skipping this run.");
            return;
        }

        _isProcessing = true;

        try
        {
            _logger.LogInformation("Starting session termination processing at {Time}", DateTime.UtcNow);

            // Disposing the scope at the end of the tick also disposes the context and the helpers
            // resolved from it.
            using var scope = _serviceScopeFactory.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var dateTimeService = scope.ServiceProvider.GetRequiredService<IDateTimeService>();
            var timezoneHelper = scope.ServiceProvider.GetRequiredService<ITimezoneHelper>();

            // Get holding company users and active sub-users, excluding deleted users
            var users = await dbContext.Users
                .Include(u => u.Setting)
                .Where(u => (u.ParentId == null || u.Status == Shared.Enums.User.UserStatus.Active) && !u.IsDeleted)
                .ToListAsync();

            // Captured once, so every user in this tick is judged against the same instant however
            // long the loop takes.
            var utcNow = DateTime.UtcNow;
            int totalTerminated = 0;

            foreach (var user in users)
            {
                try
                {
                    // Determine timezone: user's setting timezone or parent's timezone
                    string userTimezone = "America/Los_Angeles"; // Default to Pacific Time

                    if (user.Setting != null && !string.IsNullOrEmpty(user.Setting.Timezone))
                    {
                        userTimezone = user.Setting.Timezone;
                    }
                    else if (user.ParentId.HasValue)
                    {
                        // The parent is fetched only for sub-users whose own setting has no
                        // timezone, which costs one query per such user.
                        var parentUser = await dbContext.Users
                            .Include(u => u.Setting)
                            .FirstOrDefaultAsync(u => u.Id == user.ParentId.Value);

                        if (parentUser?.Setting != null && !string.IsNullOrEmpty(parentUser.Setting.Timezone))
                        {
                            userTimezone = parentUser.Setting.Timezone;
                        }
                    }

                    // Convert UTC to user's local time
                    var localTime = timezoneHelper.ConvertToLocalTime(utcNow, userTimezone);

                    // Check if it's within the 00:00 hour in user's timezone (ticks are hourly, so this matches once a day)
                    if (localTime.Hour == 0)
                    {
                        var currentTime = dateTimeService.Now;

                        // Get all active tokens for this user
                        var activeTokens = await dbContext.Tokens
                            .Where(t => t.UserId == user.Id &&
                                       t.RevokedAt == null &&
                                       t.ExpiresAt >= currentTime)
                            .ToListAsync();

                        if (activeTokens.Any())
                        {
                            int terminatedCount = 0;

                            // Revoke all active tokens (terminates sessions)
                            foreach (var token in activeTokens)
                            {
                                // Each loaded token is checked again in memory, and only tokens
                                // that IsValid accepts are revoked and counted.
                                if (token.IsValid(dateTimeService))
                                {
                                    token.Revoke(utcNow);
                                    terminatedCount++;
                                }
                            }

                            if (terminatedCount > 0)
                            {
                                // Changes are saved per user, so a later user's failure does not
                                // undo revocations that were already persisted.
                                await dbContext.SaveChangesAsync();
                                totalTerminated += terminatedCount;

                                _logger.LogInformation(
                                    "Terminated {Count} active session(s) for user {UserId} ({Email}) at midnight in timezone {Timezone}",
                                    terminatedCount, user.Id, user.Email?.Address ?? "N/A", userTimezone);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error processing session termination for user {UserId}", user.Id);
                    // Drops the failed user's pending changes, so the next user's SaveChangesAsync
                    // does not try to write them again.
                    dbContext.ChangeTracker.Clear();
                }
            }

            if (totalTerminated > 0)
            {
                _logger.LogInformation("Session termination processing completed. Terminated {Count} total session(s) at {Time}", totalTerminated, DateTime.UtcNow);
            }
            else
            {
                _logger.LogInformation("Session termination processing completed. No sessions to terminate at {Time}", DateTime.UtcNow);
            }
        }
        catch (Exception ex)
        {
            // A failure outside the per-user loop, such as the user query, ends this tick. The
            // next hourly tick still runs.
            _logger.LogError(ex, "Error occurred while processing session termination");
        }
        finally
        {
            // Reset even after an error; otherwise every later tick would be skipped.
            _isProcessing = false;
        }
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
