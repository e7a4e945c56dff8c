/*
 * Attempt-limit and block-duration settings, bound from the section named AuthOptions.
 */
using elralin.Shared.Abstractions;
using elralin.Shared.ValidationAttributes;

namespace elralin.Shared.AppSettings;

public sealed class AuthOptions : IAppOptions
{
    [RequiredGreaterThanZero] public int MaximumAttempts { get; private init; }
    [RequiredGreaterThanZero] public int SecondsBlocked { get; private init; }

    public static string ConfigSectionPath => nameof(AuthOptions);

    /// <summary>
    /// The private init setters block initializers outside the class, so code builds instances
    /// here, and no range check runs.
    /// </summary>
    public static AuthOptions Create(int maximumAttempts, int secondsBlocked) =>
        new()
        {
            MaximumAttempts = maximumAttempts,
            SecondsBlocked = secondsBlocked
        };
}
