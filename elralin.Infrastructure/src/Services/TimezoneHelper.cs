/*
 * Converts times between UTC and a user's regional zone, and uses America/Los_Angeles when no zone
 * is known. The zone comes either from the user's stored Setting through a database context the
 * caller passes in, or from the request's token claims through IJWTService.
 */
using ExpressTimezone;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using System.Globalization;

namespace elralin.Infrastructure.Services;

public class TimezoneHelper : ITimezoneHelper, IAppService
{
    private readonly IJWTService _jwtToken;
    public TimezoneHelper(IJWTService _jwtToken)
    {
        this._jwtToken = _jwtToken;
    }

    public async Task<string> GetTimezone(Guid userId, DatabaseContext dbContext)
    {
        // Include loads Setting so user.Setting is filled in; an unknown id falls back to the
        // default zone.
        var user = await dbContext.Users.Include(u => u.Setting).Where(u => u.Id == userId).FirstOrDefaultAsync();
        return user != null ? user.Setting.Timezone : "America/Los_Angeles";
    }

    public DateTime ConvertToLocalTime(DateTime dateTime, string userTimezone = "America/Los_Angeles") 
        => ExpressTimeZone.UTCToRegionalTime(dateTime, timeZoneId:userTimezone);
    
    public DateTime ConvertToUtc(DateTime dateTime, string userTimezone = "America/Los_Angeles")
        => ExpressTimeZone.RegionalTimeToUTC(dateTime, timeZoneId: userTimezone);

    public DateTime ConvertStringToUtcNow(string timeString, string userTimezone = "America/Los_Angeles")
    {
        // Combine today's date with the time string
        string todayDateString = DateTime.UtcNow.Date.ToString("yyyy-MM-dd");
        // For example, "09:30" is joined to today's UTC date, which near midnight can differ from
        // the user's local date.
        string fullDateTimeString = $"{todayDateString} {timeString}";

        // Parse using the space-separated format
        if (DateTime.TryParseExact(fullDateTimeString, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedLocalTime))
        {
            // This uses the OS zone list, not ExpressTimeZone, and throws for unknown ids. The
            // parsed value has kind Unspecified, which is what ConvertTimeToUtc needs when given a
            // source zone.
            TimeZoneInfo localTimeZone = TimeZoneInfo.FindSystemTimeZoneById(userTimezone);
            return TimeZoneInfo.ConvertTimeToUtc(parsedLocalTime, localTimeZone).ToUniversalTime();
        }

        // Reached for anything other than exactly HH:mm, such as "9:30" or "09:30:00".
        throw new FormatException("Invalid time string format");
    }

    public DateTime GetUserRegionalNow()
    {
        // Null when the request has no timezone claim, which leads to the default below.
        var timezone = _jwtToken.ExtractTimezone();
        timezone = timezone ?? "America/Los_Angeles";

        return ConvertToLocalTime(DateTime.UtcNow, timezone);
    }
}
