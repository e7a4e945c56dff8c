/*
 * Cache expiry settings from the CacheOptions section: an absolute lifetime in hours and a sliding
 * window in seconds, both required above zero.
 */
using elralin.Shared.Abstractions;
using elralin.Shared.ValidationAttributes;

namespace elralin.Shared.AppSettings;

public sealed class CacheOptions : IAppOptions
{
    [RequiredGreaterThanZero] public int AbsoluteExpirationInHours { get; private init; }
    [RequiredGreaterThanZero] public int SlidingExpirationInSeconds { get; private init; }

    public static string ConfigSectionPath => nameof(CacheOptions);
}
