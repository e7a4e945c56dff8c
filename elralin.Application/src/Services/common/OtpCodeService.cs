using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.common;
using elralin.Domain.Entities.Common;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Application.Services.common;

/// <summary>
/// Provides methods for generating and validating OTP (One-Time Password) codes used for authentication and verification purposes.
/// </summary>
/// <remarks>The service manages OTP creation, expiration, and usage to help prevent unauthorized access and replay attacks.</remarks>
public class OtpCodeService(DatabaseContext context) : IOtpCodeService, IAppService
{
    private readonly DatabaseContext _context = context;

    /// <summary>
    /// Generates a new one-time password (OTP) code for a specified user and stores it in the database.
    /// </summary>
    /// <remarks>The generated OTP code expires after the specified time span and can only be used once. The code is saved immediately and returned to the caller.</remarks>
    /// <param name="userId">The unique identifier of the user for whom the OTP code is being generated.</param>
    /// <param name="target">The target entity or resource the OTP code authorizes access to.</param>
    /// <param name="type">The type of OTP code to generate.</param>
    /// <param name="expiresIn">The amount of time before the OTP code expires and can no longer be used.</param>
    /// <returns>An <see cref="OtpCode"/> object containing the generated OTP code, its type, target, expiration time, and user
    /// identifier.</returns>
    public async Task<OtpCode> GenerateAsync(Guid userId, OtpTargetType target, OtpType type, TimeSpan expiresIn)
    {
        // The upper bound is exclusive, so codes run from 100000 to 999998 and always have six
        // digits.
        var code = RandomNumberGenerator.GetInt32(100000, 999999).ToString();

        var otp = new OtpCode(){
            Code = code,
            Target = target,
            Type = type,
            ExpiresAt = DateTime.UtcNow.Add(expiresIn),
            UserId = userId
        };

        _context.OtpCodes.Add(otp);
        // Saved before returning so that VerifyAsync can find the code as soon as the caller sends
        // it.
        await _context.SaveChangesAsync();

        return otp;
    }

    /// <summary>
    /// Validates the specified OTP code for the given user and context, ensuring it matches the expected target and type, and has not been used or expired.
    /// </summary>
    /// <remarks>If the OTP code is valid, it is marked as used and cannot be reused.</remarks>
    /// <param name="userId">The unique identifier of the user for whom the OTP code is being validated.</param>
    /// <param name="target">The target entity or resource the OTP code is intended for.</param>
    /// <param name="type">The type of OTP code to validate against the stored code.</param>
    /// <param name="code">The OTP code to validate. Must match an unused code issued for the specified user, target, and type.</param>
    /// <returns><see langword="true"/> if the OTP code is valid and successfully marked as used; otherwise, <see langword="false"/>.</returns>
    public async Task<bool> VerifyAsync(Guid userId, OtpTargetType target, OtpType type, string code)
    {
        // Only unused codes for this exact user, target and type match. If the same code was
        // issued twice, the newest one is chosen.
        var otp = await _context.OtpCodes
            .Where(o => o.Target == target && o.Type == type && o.Code == code && !o.IsUsed && o.UserId == userId)
            .OrderByDescending(o => o.CreatedAt)
            .FirstOrDefaultAsync();

        // Expiry is checked only on the newest match. An expired code is left unmarked and just
        // yields false.
        if (otp == null || otp.IsExpired())
            return false;

        // Marking and saving the code means a second call with the same code finds no row and
        // fails.
        otp.MarkAsUsed();
        await _context.SaveChangesAsync();

        return true;
    }
}
