using System.Linq;
using Microsoft.EntityFrameworkCore;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Application.Interfaces;

namespace elralin.PublicApi.Middlewares;

/// <summary>
/// Middleware that checks user inactivity timeout and blocks expired requests while allowing auth, health, and public endpoints.
/// </summary>
public class InactivityTimeoutMiddleware
{
    private readonly RequestDelegate _next;

    public InactivityTimeoutMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, IServiceProvider serviceProvider)
    {
        // Skip check if user is not authenticated (but still call next to check for anonymous endpoints)
        if (context.User.Identity?.IsAuthenticated != true)
        {
            await _next(context);
            return;
        }

        // We must not block login or logout endpoints, as users need to be able to re-authenticate
        var path = context.Request.Path.Value?.ToLower() ?? "";
        if (path.Contains("/api/auth/") ||
            path.Contains("/api/public/") ||
            path.Contains("/api/profile/2fa/verify-complete") ||
            path.Contains("/health"))
        {
            await _next(context);
            return;
        }

        try
        {
            using var scope = serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var currentUserProvider = scope.ServiceProvider.GetRequiredService<ICurrentUserProvider>();
            var dateTimeService = scope.ServiceProvider.GetRequiredService<IDateTimeService>();

            var userInfo = currentUserProvider.GetCurrentUser();

            // Load the current user
            var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
            if (user == null)
            {
                await _next(context);
                return;
            }

            var currentTime = dateTimeService.Now;

            // Check if user has freshly issued active refresh tokens
            var hasActiveTokens = await dbContext.Tokens.AnyAsync(t =>
                t.UserId == user.Id &&
                t.RevokedAt == null &&
                t.ExpiresAt >= currentTime &&
                t.CreatedAt >= currentTime.AddMinutes(-2));

            // Only enforce logout timeout if no token was just issued and the last access is known
            if (!hasActiveTokens && user.LastAccessAt.HasValue)
            {
                var inactivity = currentTime - user.LastAccessAt.Value;
                int timeoutMinutes = 0;
                
                if (user.LogoutTimeoutType == Shared.Enums.LogoutTimeoutTypeEnum.Default)
                {
                    timeoutMinutes = 30;
                }
                else if (user.LogoutTimeoutType == Shared.Enums.LogoutTimeoutTypeEnum.Custom)
                {
                    int hours = int.TryParse(user.LogoutTimeoutHour, out var hRes) ? hRes : 0;
                    int minutes = int.TryParse(user.LogoutTimeoutMinute, out var mRes) ? mRes : 0;
                    timeoutMinutes = (hours * 60) + minutes;
                }
                
                if (timeoutMinutes > 0 && inactivity.TotalMinutes >= timeoutMinutes)
                {
                    // User exceeded inactivity timeout - revoke all their tokens
                    var tokens = await dbContext.Tokens.Where(t => t.UserId == user.Id && t.RevokedAt == null && t.ExpiresAt >= currentTime).ToListAsync();
                    foreach (var token in tokens)
                    {
                        token.Revoke(dateTimeService.Now);
                    }
                    await dbContext.SaveChangesAsync();

                    // Log session timeout logout
                    try
                    {
                        var auditService = scope.ServiceProvider.GetService<elralin.Application.Interfaces.ISecurityAuditLogService>();
                        if (auditService is not null)
                        {
                            await auditService.LogAsync(
                                eventType: Shared.Enums.SecurityAuditEventType.SessionTimeoutExpired,
                                description: "Session expired due to inactivity",
                                actorUserId: user.Id
                            );
                        }
                    }
                    catch { /* Ignore audit failure */ }

                    // Reject request with 401 unauthorized response to force frontend redirect to login
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsJsonAsync(new { succeeded = false, message = "Your session has expired due to inactivity. Please log in again." });
                    return;
                }
            }

            // User is active, update their last access timestamp
            user.LastAccessAt = dateTimeService.Now;
            await dbContext.SaveChangesAsync();
        }
        catch
        {
            // Silently proceed on any database errors
        }

        await _next(context);
    }
}
