namespace elralin.Infrastructure.Security.CurrentUserExtract;

/// <summary>
/// The signed-in user as read from the token's claims. The constants name the claims that carry
/// the user's first name and settings.
/// </summary>
public sealed record CurrentUser(Guid Id, string Name, string Email, string TimeZoneId, string DatePattern, string TimePattern)
{
    public const string FirstName = "first_name";
    public const string Timezone = "timezone";
    public const string DateFormat = "date_format";
    public const string TimeFormat = "time_format";
}
