/*
 * Each call to Hash draws a new random salt. Compare reads the iterations and salt back out of the
 * stored string.
 */
using System.Security.Cryptography;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Services;

/// <summary>
/// Salted PBKDF2 (SHA-256) hashes, stored as "iterations.salt.hash" in Base64.
/// </summary>
public sealed class HashService : IHashService, IAppService
{
    /// <summary>
    /// Written into each hash string, so Compare uses the stored count rather than this constant.
    /// </summary>
    private const int Iterations = 100_000;
    private const int SaltSize = 16;
    private const int HashSize = 32;

    public string Hash(string text)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var hash = Rfc2898DeriveBytes.Pbkdf2(text, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(hash)}";
    }

    public bool Compare(string text, string hash)
    {
        var parts = hash.Split('.');
        // A string without three parts or with a non-numeric count gives false. Invalid Base64 in
        // the other parts throws a FormatException.
        if (parts.Length != 3 || !int.TryParse(parts[0], out var iterations)) return false;

        var expected = Convert.FromBase64String(parts[2]);
        // Derives as many bytes as the stored hash holds, then compares in fixed time.
        var actual = Rfc2898DeriveBytes.Pbkdf2(text, Convert.FromBase64String(parts[1]), iterations, HashAlgorithmName.SHA256, expected.Length);
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }
}
