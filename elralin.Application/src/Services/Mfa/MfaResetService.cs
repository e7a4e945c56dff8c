/*
 * Lets an administrator start an MFA reset for another user in the same organization, and read
 * back the history of such resets. Both public methods run the same gate in order: resolve the
 * current user from the request context, load that user from the database, check the admin role,
 * then check organization scope with IsTargetInScope. Generating a reset stores only a hash of a
 * random passkey and a 15-minute expiry on the target user, clears any lockout, saves, and then
 * writes a MfaResetInitiated audit entry whose description is the reason. The history method reads
 * those same audit entries back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.Mfa;
using elralin.Application.Responses.Mfa;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services.Mfa;

public class MfaResetService : IMfaResetService, IAppService
{
    /// <summary>Passkeys are short-lived — admin shares it out-of-band, then targeted user has 15 minutes to consume it.</summary>
    private static readonly TimeSpan PasskeyTtl = TimeSpan.FromMinutes(15);

    private readonly DatabaseContext _context;
    private readonly ICurrentUserProvider _currentUser;
    private readonly IHashService _hashService;
    private readonly IDateTimeService _dateTime;
    private readonly ISecurityAuditLogService _audit;
    private readonly ILogger<MfaResetService> _logger;

    /// <summary>
    /// Used both as the number of random bytes drawn and as the number of characters produced, one
    /// byte per character.
    /// </summary>
    private const int PasskeyLength = 16;
    /// <summary>
    /// Holds 24 upper-case letters, 23 lower-case letters, 8 digits and 8 symbols, so every class
    /// that GeneratePasskey checks for can appear.
    /// </summary>
    private static readonly char[] PasskeyAlphabet =
        "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789!@#$%^&*".ToCharArray();

    public MfaResetService(
        DatabaseContext context,
        ICurrentUserProvider currentUser,
        IHashService hashService,
        IDateTimeService dateTime,
        ISecurityAuditLogService audit,
        ILogger<MfaResetService> logger)
    {
        _context = context;
        _currentUser = currentUser;
        _hashService = hashService;
        _dateTime = dateTime;
        _audit = audit;
        _logger = logger;
    }

    /// <summary>
    /// Each check returns the first failing result. The reason is validated before any database
    /// access, and the passkey is created only after every check passes.
    /// </summary>
    public async Task<ApiResult<MfaResetPasskeyResponse>> GenerateResetPasskeyAsync(Guid targetUserId, AdminGenerateMfaResetPasskeyRequest request)
    {
        try
        {
            // A null request or a null reason becomes an empty string and fails the minimum.
            // Length is counted after trimming, so "  ab  " is rejected.
            var reason = (request?.Reason ?? string.Empty).Trim();
            if (reason.Length < 3)
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseBadRequest("Please provide a reason (at least 3 characters).");
            }
            if (reason.Length > 500)
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseBadRequest("Reason is too long (max 500 characters).");
            }

            var ctx = _currentUser.GetCurrentUser();
            if (ctx == null || ctx.Id == Guid.Empty)
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseUnauthorized("Unable to identify the requesting user.");
            }

            var caller = await _context.Users.FirstOrDefaultAsync(u => u.Id == ctx.Id);
            if (caller == null)
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseUnauthorized("Unable to identify the requesting user.");
            }

            if (!await MfaRoleHelper.IsAdminAsync(_context, caller.Id))
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseForbidden("Only administrators can reset another user's MFA.");
            }

            // Self-reset is refused before the target is loaded, so an admin cannot use this path
            // on their own account.
            if (caller.Id == targetUserId)
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseBadRequest("Use the recovery flow to reset your own MFA.");
            }

            var target = await _context.Users.FirstOrDefaultAsync(u => u.Id == targetUserId);
            // A target id that matches no user also fails scope and yields Forbidden rather than a
            // not-found result. This is why the null-forgiving access on the next assignment
            // cannot meet a null.
            if (!IsTargetInScope(caller, target))
            {
                return ApiResult<MfaResetPasskeyResponse>.ResponseForbidden("You can only reset MFA for users in your own organization.");
            }

            var plain = GeneratePasskey();
            var expiresAt = _dateTime.Now.Add(PasskeyTtl);

            // Only the hash is put on the entity, replacing any earlier passkey hash and expiry
            // for this user. The plain text leaves only through the response.
            target!.MfaResetPasskeyHash = _hashService.Hash(plain);
            target.MfaResetPasskeyExpiresAt = expiresAt;

            // Unlock the account if the admin reason was the locked
            // state — otherwise the user can't even attempt the passkey.
            target.AccessFailuresCount = 0;
            target.LockExpiresAt = null;
            target.UpdatedAt = _dateTime.Now;

            // The save happens before the audit call. If logging throws, the passkey is already
            // stored while the catch still returns a server error.
            await _context.SaveChangesAsync();

            await _audit.LogAsync(
                SecurityAuditEventType.MfaResetInitiated,
                reason,
                actorUserId: caller.Id,
                targetUserId: target.Id,
                organizationOwnerId: null);

            // ExpiresInMinutes is 15, from the whole-number TotalMinutes of the TTL.
            return ApiResult<MfaResetPasskeyResponse>.ResponseSuccess(
                new MfaResetPasskeyResponse
                {
                    Passkey = plain,
                    ExpiresAt = expiresAt,
                    ExpiresInMinutes = (int)PasskeyTtl.TotalMinutes,
                },
                "MFA reset passkey generated. It expires in 15 minutes.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GenerateResetPasskeyAsync failed for target {TargetUserId}", targetUserId);
            return ApiResult<MfaResetPasskeyResponse>.ResponseServerError(ex.Message);
        }
    }

    /// <summary>
    /// Uses the same identity, admin and scope gate as passkey generation, without the self check.
    /// An admin who is not the organization owner can therefore read their own history.
    /// </summary>
    public async Task<ApiResult<MfaResetHistoryResponse>> GetResetHistoryAsync(Guid targetUserId)
    {
        try
        {
            var ctx = _currentUser.GetCurrentUser();
            if (ctx == null || ctx.Id == Guid.Empty)
            {
                return ApiResult<MfaResetHistoryResponse>.ResponseUnauthorized("Unable to identify the requesting user.");
            }

            var caller = await _context.Users.FirstOrDefaultAsync(u => u.Id == ctx.Id);
            if (caller == null)
            {
                return ApiResult<MfaResetHistoryResponse>.ResponseUnauthorized("Unable to identify the requesting user.");
            }

            if (!await MfaRoleHelper.IsAdminAsync(_context, caller.Id))
            {
                return ApiResult<MfaResetHistoryResponse>.ResponseForbidden("Only administrators can view MFA reset history.");
            }

            var target = await _context.Users.FirstOrDefaultAsync(u => u.Id == targetUserId);
            if (!IsTargetInScope(caller, target))
            {
                return ApiResult<MfaResetHistoryResponse>.ResponseForbidden("You can only view MFA reset history for users in your own organization.");
            }

            // Read-only query of this target's reset entries, newest first and capped at 200. The
            // actor fields are null-checked inside the projection so that entries without an actor
            // user still load.
            var rows = await _context.SecurityAuditLogs
                .AsNoTracking()
                .Where(a => a.EventType == SecurityAuditEventType.MfaResetInitiated
                            && a.TargetUserId == targetUserId)
                .OrderByDescending(a => a.OccurredAt)
                .Take(200)
                .Select(a => new
                {
                    a.Id,
                    ActorFirstName = a.ActorUser == null ? null : a.ActorUser.FirstName,
                    ActorLastName = a.ActorUser == null ? null : a.ActorUser.LastName,
                    ActorEmail = a.ActorUser == null || a.ActorUser.Email == null ? null : a.ActorUser.Email.Address,
                    Reason = a.Description,
                    CreatedAt = a.OccurredAt,
                })
                .ToListAsync();

            // Builds the display name from the non-blank name parts. A first name "A" with a blank
            // last name gives "A". If both are blank, the email is used, and if there is no email,
            // "Unknown".
            var entries = rows.Select(r =>
            {
                var name = string.Join(" ", new[] { r.ActorFirstName, r.ActorLastName }
                    .Where(p => !string.IsNullOrWhiteSpace(p))).Trim();
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = string.IsNullOrWhiteSpace(r.ActorEmail) ? "Unknown" : r.ActorEmail;
                }
                return new MfaResetHistoryItemResponse
                {
                    Id = r.Id,
                    ResetByName = name,
                    ResetByEmail = r.ActorEmail ?? string.Empty,
                    Reason = r.Reason ?? string.Empty,
                    CreatedAt = r.CreatedAt,
                };
            }).ToList();

            return ApiResult<MfaResetHistoryResponse>.ResponseSuccess(
                new MfaResetHistoryResponse { Entries = entries });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetResetHistoryAsync failed for target {TargetUserId}", targetUserId);
            return ApiResult<MfaResetHistoryResponse>.ResponseServerError(ex.Message);
        }
    }

    /// <summary>
    /// An organization is identified by the owner's id: a user with no ParentId is an owner, and a
    /// member's ParentId points to that owner. For example, owner O and member M with ParentId O
    /// both map to O. M targeting O passes the org match but fails the owner rule, while O
    /// targeting M passes. Users in different organizations never match.
    /// </summary>
    private static bool IsTargetInScope(User caller, User? target)
    {
        if (target == null) return false;
        var callerOrg = caller.ParentId ?? caller.Id;
        var targetOrg = target.ParentId ?? target.Id;
        if (callerOrg != targetOrg) return false;
        if (target.ParentId == null) return false; // cannot target the org owner
        return true;
    }

    /// <summary>
    /// Builds 16 characters, each from one random byte taken modulo the alphabet size. The alphabet
    /// has 63 characters, so a byte of 130 gives index 4, which is 'E'. Draws again until the passkey
    /// holds every character class that the login form requires of a password.
    /// </summary>
    private static string GeneratePasskey()
    {
        var bytes = new byte[PasskeyLength];
        // Fills the buffer from the platform's cryptographic random number generator.
        System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
        var alphabetLen = PasskeyAlphabet.Length;
        var chars = new char[PasskeyLength];
        for (int i = 0; i < PasskeyLength; i++)
        {
            chars[i] = PasskeyAlphabet[bytes[i] % alphabetLen];
        }
        var passkey = new string(chars);
        // If any of upper case, lower case, digit or symbol is missing, the method calls itself to
        // draw a fresh set of 16 bytes. Every symbol in the alphabet counts as
        // non-letter-or-digit.
        return passkey.Any(char.IsUpper) && passkey.Any(char.IsLower) && passkey.Any(char.IsDigit) && passkey.Any(c => !char.IsLetterOrDigit(c))
            ? passkey
            : GeneratePasskey();
    }
}
