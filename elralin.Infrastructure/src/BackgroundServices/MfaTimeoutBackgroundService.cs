/*
 * Periodically revokes the still-valid tokens of users who have stayed inactive longer than their
 * configured timeout. StartAsync creates a timer that fires at once and then every 30 minutes.
 * Each tick runs ProcessMfaTimeouts, which resolves the database context and clock from a fresh
 * scope, loads every user, and compares each user's last access with that user's timeout. A flag
 * shared between ticks makes a tick skip while an earlier run is still marked in progress.
 * StopAsync stops further ticks and Dispose releases the timer.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Infrastructure.BackgroundServices;

public class MfaTimeoutBackgroundService : IHostedService, IDisposable
{
    private readonly ILogger<MfaTimeoutBackgroundService> _logger;
    /// <summary>
    /// Assigned only in StartAsync, so StopAsync and Dispose use null-conditional calls in case the
    /// service never started.
    /// </summary>
    private Timer? _timer;
    /// <summary>
    /// Each run creates its own scope and disposes it at the end, so the resolved DatabaseContext
    /// and IDateTimeService never outlive a single pass.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Set at the start of a run and cleared in the finally block, so a tick that arrives during a
    /// slow pass logs a warning and returns instead of starting a second pass over the same tokens.
    /// </summary>
    private bool _isProcessing;

    public MfaTimeoutBackgroundService(
        IServiceScopeFactory serviceScopeFactory,
        ILogger<MfaTimeoutBackgroundService> logger)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("MFA Timeout Background Service is starting.");
        
        // Run every 30 minutes
        _timer = new Timer(ProcessMfaTimeouts, null, TimeSpan.Zero, TimeSpan.FromMinutes(30));
        
        // The timer callback runs on its own, so this returns without waiting for the first pass
        // to finish.
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("MFA Timeout Background Service is stopping.");
        
        // Change with Infinite disables future callbacks without disposing the timer; a pass
        // already running is not cancelled and runs to its end.
        _timer?.Change(Timeout.Infinite, 0);
        
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }

    /// <summary>
    /// The outer try catches failures of the whole pass, while the inner try around each user lets
    /// one user's failure be logged without ending the loop.
    /// </summary>
    private async void ProcessMfaTimeouts(object? state)
    {
        if (_isProcessing)
        {
            _logger.LogWarning("MFA timeout processing is already in progress. Skipping this run.");
            return;
        }

        _isProcessing = true;

        try
        {
            _logger.LogInformation("Starting MFA timeout processing at {Time}", DateTime.UtcNow);

            using var scope = _serviceScopeFactory.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var dateTimeService = scope.ServiceProvider.GetRequiredService<IDateTimeService>();

            // One timestamp is taken for the whole pass, so every user is compared against the
            // same moment and every revoked token gets the same revocation time.
            var currentTime = dateTimeService.Now;
            // All users are loaded, not only those with tokens; users without valid tokens are
            // filtered out one by one below.
            var usersWithTokensList = await context.Users.ToListAsync();

            // Process each user individually to calculate timeout correctly
            var userLogoutCount = 0;
            var totalTokensRevoked = 0;

            foreach (var user in usersWithTokensList)
            {
                try
                {
                    // Check if user has valid tokens (not expired or revoked)
                    var validTokens = await context.Tokens
                        .Where(t => t.UserId == user.Id &&
                                    t.RevokedAt == null &&
                                    t.ExpiresAt >= currentTime)
                        .ToListAsync();

                    // A token whose ExpiresAt equals currentTime still counts as valid here.
                    if (!validTokens.Any())
                        continue;

                    var shouldLogout = false;

                    // Calculate timeout based on user's MfaTimeoutType
                    TimeSpan? timeout = null;

                    // Any MfaTimeoutType other than Default or Custom leaves timeout null, so
                    // shouldLogout stays false and the user is skipped before any revocation.
                    if (user.MfaTimeoutType == TimeoutTypeEnum.Default)
                    {
                        timeout = TimeSpan.FromMinutes(30);
                    }
                    else if (user.MfaTimeoutType == TimeoutTypeEnum.Custom)
                    {
                        if (string.IsNullOrEmpty(user.LogoutTimeoutHour) || string.IsNullOrEmpty(user.LogoutTimeoutMinute))
                        {
                            _logger.LogWarning("User {UserId} has Custom MfaTimeoutType but missing LogoutTimeoutHour or LogoutTimeoutMinute. Skipping.", user.Id);
                            continue;
                        }

                        if (!int.TryParse(user.LogoutTimeoutHour, out var hours) ||
                            !int.TryParse(user.LogoutTimeoutMinute, out var minutes))
                        {
                            _logger.LogWarning("User {UserId} has invalid LogoutTimeoutHour or LogoutTimeoutMinute values. Skipping.", user.Id);
                            continue;
                        }

                        // For example, hour "1" and minute "45" give 1:45. The parsed values are
                        // not range-checked, so "0" and "90" give 1:30.
                        timeout = TimeSpan.FromHours(hours).Add(TimeSpan.FromMinutes(minutes));
                    }

                    if (timeout.HasValue)
                    {
                        // If LastAccessAt is null, user has active tokens but never accessed app
                        // They should be logged out (never accessed = inactive)
                        if (!user.LastAccessAt.HasValue)
                        {
                            shouldLogout = true;
                            _logger.LogInformation(
                                "User {UserId} ({Email}) has active tokens but no LastAccessAt record. Will be logged out.",
                                user.Id,
                                user.Email?.Address ?? "N/A");
                        }
                        else
                        {
                            // Check if user's last access time has exceeded timeout
                            var timeSinceLastAccess = currentTime - user.LastAccessAt.Value;

                            // The boundary counts as still active: with a 30-minute timeout and
                            // last access at 10:00, a pass at 10:30 keeps the user, while one at
                            // 10:31 logs them out.
                            if (timeSinceLastAccess <= timeout.Value)
                            {
                                // User still within timeout period, skip
                                continue;
                            }

                            // User has exceeded timeout, log them out
                            shouldLogout = true;
                            _logger.LogInformation(
                                "User {UserId} ({Email}) exceeded timeout. LastAccessAt: {LastAccessAt}, Timeout: {Timeout}, TimeSinceLastAccess: {TimeSinceLastAccess}",
                                user.Id,
                                user.Email?.Address ?? "N/A",
                                user.LastAccessAt.Value,
                                timeout.Value,
                                timeSinceLastAccess);
                        }
                    }

                    if (!shouldLogout)
                        continue;

                    // Revoke all valid tokens for this user
                    var userTokensRevoked = 0;
                    foreach (var token in validTokens)
                    {
                        // Each loaded token is checked again with its own IsValid against the
                        // date-time service, and only tokens that pass are revoked and counted.
                        if (token.IsValid(dateTimeService))
                        {
                            token.Revoke(currentTime);
                            userTokensRevoked++;
                        }
                    }

                    if (userTokensRevoked > 0)
                    {
                        // Saving once per user means revocations already saved for earlier users
                        // stay saved if a later user fails.
                        await context.SaveChangesAsync();

                        userLogoutCount++;
                        totalTokensRevoked += userTokensRevoked;

                        _logger.LogInformation(
                            "Logged out user {UserId} ({Email}). Revoked {Count} active token(s). MfaTimeoutType: {MfaTimeoutType}, Timeout: {Timeout}",
                            user.Id,
                            user.Email?.Address ?? "N/A",
                            userTokensRevoked,
                            user.MfaTimeoutType,
                            timeout);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error processing MFA timeout for user {UserId}", user.Id);
                    // Clearing the tracker drops the failed user's unsaved token changes, so the
                    // next user's SaveChangesAsync does not write them.
                    context.ChangeTracker.Clear();
                }
            }

            if (userLogoutCount > 0)
            {
                _logger.LogInformation(
                    "MFA timeout processing completed. Logged out {UserCount} user(s) and revoked {TokenCount} token(s) at {Time}",
                    userLogoutCount,
                    totalTokensRevoked,
                    DateTime.UtcNow);
            }
            else
            {
                _logger.LogInformation(
                    "MFA timeout processing completed. No users to log out at {Time}",
                    DateTime.UtcNow);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while processing MFA timeouts");
        }
        finally
        {
            // Cleared even after an error, so the next tick can start a new pass.
            _isProcessing = false;
        }
    }
}
