using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Services;

/// <summary>
/// Helper service for timezone conversions and user timezone retrieval
/// </summary>
public interface ITimezoneHelper : IAppService
{
    /// <summary>
    /// Gets the user's timezone, falling back to parent user (holding company) if not set
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <param name="dbContext">Database context</param>
    /// <returns>User's timezone or parent's timezone, or default timezone if not found</returns>
    Task<string> GetTimezone(Guid userId, DatabaseContext dbContext);

    /// <summary>
    /// Converts UTC DateTime to user's local time
    /// </summary>
    /// <param name="dateTime">UTC DateTime</param>
    /// <param name="userTimezone">User's timezone (e.g., "America/Los_Angeles")</param>
    /// <returns>Local DateTime in user's timezone</returns>
    DateTime ConvertToLocalTime(DateTime dateTime, string userTimezone = "America/Los_Angeles");

    /// <summary>
    /// Converts user's local time to UTC DateTime
    /// </summary>
    /// <param name="dateTime">Local DateTime in user's timezone</param>
    /// <param name="userTimezone">User's timezone (e.g., "America/Los_Angeles")</param>
    /// <returns>UTC DateTime</returns>
    DateTime ConvertToUtc(DateTime dateTime, string userTimezone = "America/Los_Angeles");

    /// <summary>
    /// Gets the current regional time in the user's timezone.
    /// This retrieves the user's timezone and returns the current time in that timezone.
    /// </summary>
    /// <returns>Current DateTime in user's timezone</returns>
    DateTime GetUserRegionalNow();
}
