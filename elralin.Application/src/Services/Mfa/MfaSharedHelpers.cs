/*
 * Shared MFA helpers that load the signed-in user's record from the database, trim security
 * answers before hashing, and produce random recovery keys from a fixed character set.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;

namespace elralin.Application.Services.Mfa;

internal static class MfaSharedHelpers
{
    private const int RecoveryKeyLength = 16;

    /// <summary>Loads the user identified by <see cref="ICurrentUserProvider"/> from the database.</summary>
    public static async Task<User?> LoadCurrentUserAsync(DatabaseContext context, ICurrentUserProvider currentUser)
    {
        var ctx = currentUser.GetCurrentUser();
        // No identity or an empty id yields null, which callers turn into a not-found result.
        if (ctx == null || ctx.Id == Guid.Empty)
            return null;

        return await context.Users.FirstOrDefaultAsync(u => u.Id == ctx.Id);
    }

    public static string NormalizeAnswer(string answer) => answer.Trim();

    private static readonly char[] RecoveryAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789".ToCharArray();

    public static string GenerateRecoveryKey()
    {
        var bytes = new byte[RecoveryKeyLength];
        RandomNumberGenerator.Fill(bytes);
        var chars = new char[RecoveryKeyLength];
        var range = RecoveryAlphabet.Length;
        for (var i = 0; i < RecoveryKeyLength; i++)
            chars[i] = RecoveryAlphabet[bytes[i] % range];
        return new string(chars);
    }
}
