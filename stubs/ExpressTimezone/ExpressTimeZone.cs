// Stand-in for the ExpressTimezone NuGet package (not served here): only the members this project
// calls, converting through the system's time zone data (IANA or Windows ids).
namespace ExpressTimezone;

public static class ExpressTimeZone
{
    public static DateTime UTCToRegionalTime(DateTime utcDateTime, string timeZoneId) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));

    public static DateTime RegionalTimeToUTC(DateTime regionalDateTime, string timeZoneId) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(regionalDateTime, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
}
