/*
 * Token settings from the JwtOptions section: audience, issuer, secret and a lifetime in seconds
 * that must be above zero.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Shared.Abstractions;
using elralin.Shared.ValidationAttributes;

namespace elralin.Shared.AppSettings;

public sealed class JwtOptions : IAppOptions
{
    [Required] public string Audience { get; private init; } = default!;
    [Required] public string Issuer { get; private init; } = default!;
    [RequiredGreaterThanZero] public int Seconds { get; private init; }
    [Required] public string Secret { get; private init; } = default!;

    public static string ConfigSectionPath => nameof(JwtOptions);

    /// <summary>
    /// Builds an instance in code, because the private init setters rule out initializers; it skips
    /// the attribute checks that binding through GetOptions runs.
    /// </summary>
    public static JwtOptions Create(string audience, string issuer, int seconds, string secret) =>
        new()
        {
            Audience = audience,
            Issuer = issuer,
            Seconds = seconds,
            Secret = secret
        };
}
