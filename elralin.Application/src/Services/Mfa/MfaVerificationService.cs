/*
 * Runs the second-factor and recovery steps for the signed-in user. These are a TOTP code check, a
 * recovery key or admin reset passkey, randomly drawn security questions with their answers, and a
 * forced password change afterwards. Each public method loads the user through
 * GetCurrentUserAsync, changes fields on that user and persists them with one SaveChangesAsync on
 * the shared DatabaseContext. A successful recovery-key or security-question check sets
 * MustChangePassword, and ResetPasswordAfterRecoveryAsync accepts a new password only while that
 * flag is set, then clears it. Each public method catches any exception, logs it and returns a
 * server-error result instead of throwing.
 */
using Microsoft.AspNetCore.Http;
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

public class MfaVerificationService : IMfaVerificationService, IAppService
{
    /// <summary>
    /// Minimum number of stored questions a user needs, and how many GetRandomQuestionsAsync draws;
    /// VerifySecurityQuestionsAsync also quotes it in its answer-count error message.
    /// </summary>
    private const int QuestionsToAsk = 3;

    /// <summary>
    /// Used both to load the current user and to save every change the methods make to that user.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly ICurrentUserProvider _currentUser;
    private readonly IMfaTotpService _totp;
    private readonly IHashService _hashService;
    private readonly IDateTimeService _dateTime;
    private readonly ISecurityAuditLogService _audit;
    private readonly ILogger<MfaVerificationService> _logger;

    public MfaVerificationService(
        DatabaseContext context,
        ICurrentUserProvider currentUser,
        IMfaTotpService totp,
        IHashService hashService,
        IDateTimeService dateTime,
        ISecurityAuditLogService audit,
        ILogger<MfaVerificationService> logger)
    {
        _context = context;
        _currentUser = currentUser;
        _totp = totp;
        _hashService = hashService;
        _dateTime = dateTime;
        _audit = audit;
        _logger = logger;
    }

    /// <summary>
    /// Checks the code against the user's authenticator key and, on success, only stamps
    /// LastMfaVerifiedAt and UpdatedAt; it leaves MustChangePassword and the lockout fields alone.
    /// </summary>
    public async Task<ApiResult> VerifyTotpAsync(VerifyTotpRequest request)
    {
        try
        {
            // The null-conditional means a null request yields a bad-request result before any
            // database work rather than a NullReferenceException.
            if (string.IsNullOrWhiteSpace(request?.Code))
            {
                return ApiResult.ResponseBadRequest("Code is required.");
            }

            var user = await GetCurrentUserAsync();
            if (user is null)
            {
                return ApiResult.ResponseNotFound("User not found");
            }

            if (string.IsNullOrWhiteSpace(user.AuthenticatorKey))
            {
                return ApiResult.ResponseBadRequest("Authenticator is not configured.");
            }

            // A wrong code returns immediately and does not increase AccessFailuresCount here, so
            // nothing is saved on failure.
            if (!_totp.VerifyCode(user.AuthenticatorKey, request.Code))
            {
                return ApiResult.ResponseBadRequest("Verification code is invalid.");
            }

            // Now is read twice, so the two timestamps can differ slightly.
            user.LastMfaVerifiedAt = _dateTime.Now;
            user.UpdatedAt = _dateTime.Now;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Verification successful.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "VerifyTotpAsync failed");
            return ApiResult.ResponseServerError(ex.Message);
        }
    }

    /// <summary>
    /// Accepts either the user's own recovery key or an admin-issued reset passkey, both checked by
    /// hash comparison against the same trimmed input.
    /// </summary>
    public async Task<ApiResult<MfaVerificationResultResponse>> VerifyRecoveryKeyAsync(VerifyRecoveryKeyRequest request)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(request?.RecoveryKey))
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseBadRequest("Recovery key is required.");
            }

            var user = await GetCurrentUserAsync();
            if (user is null)
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseNotFound("User not found");
            }

            // Trimming lets a key pasted with surrounding spaces or a newline still match;
            // whitespace inside the key is kept.
            var trimmed = request.RecoveryKey.Trim();
            // An empty stored hash short-circuits, so Compare is never called against a missing
            // recovery key.
            var matchesUserRecoveryKey = !string.IsNullOrEmpty(user.RecoveryKeyHash) &&
                                         _hashService.Compare(trimmed, user.RecoveryKeyHash);
            // The passkey counts only while its expiry is strictly later than now; an expiry equal
            // to now, or no expiry at all, rejects it.
            var matchesAdminPasskey = !string.IsNullOrEmpty(user.MfaResetPasskeyHash) &&
                                      user.MfaResetPasskeyExpiresAt.HasValue &&
                                      user.MfaResetPasskeyExpiresAt.Value > _dateTime.Now &&
                                      _hashService.Compare(trimmed, user.MfaResetPasskeyHash);

            // When neither matches, the method returns before any field changes, so nothing is
            // saved.
            if (!matchesUserRecoveryKey && !matchesAdminPasskey)
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseBadRequest("Recovery key is invalid.");
            }

            // If the user's recovery key matched, they self-recovered — consume the key.
            // If the admin passkey matched, reset full MFA state so the next login
            // re-triggers setup, then clear the passkey after one use.
            if (matchesUserRecoveryKey)
            {
                // If the input matches both the recovery key and the passkey, only this branch
                // runs, so the passkey and its expiry stay in place.
                user.RecoveryKeyHash = null;
                user.IsRecoveryKeySaved = false;
            }
            else
            {
                user.MfaResetPasskeyHash = null;
                user.MfaResetPasskeyExpiresAt = null;
                user.IsMfaSetupComplete = false;
                user.AuthenticatorKey = null;
                user.IsTwoFactorEnabled = false;
                user.Is2FaEnabled = false;
                user.IsAdmin2FaConfigured = false;
                user.IsRecoveryKeySaved = false;
                user.RecoveryKeyHash = null;
                // Only the flag is cleared here; the user's UserSecurityQuestions rows are not
                // removed by this method.
                user.IsSecurityQuestionsSet = false;
            }

            // Both paths unlock the account and force a password change, which is the state
            // ResetPasswordAfterRecoveryAsync requires.
            user.LastMfaVerifiedAt = _dateTime.Now;
            user.MustChangePassword = true;
            user.AccessFailuresCount = 0;
            user.LockExpiresAt = null;
            user.UpdatedAt = _dateTime.Now;

            await _context.SaveChangesAsync();

            // The audit entry is written after the save, so an exception from LogAsync returns a
            // server error even though the recovery changes are already stored.
            if (matchesAdminPasskey)
            {
                await _audit.LogAsync(
                    SecurityAuditEventType.MfaFailure,
                    "User used admin-issued MFA reset passkey on verify screen",
                    user.Id,
                    user.Id);
            }

            return ApiResult<MfaVerificationResultResponse>.ResponseSuccess(new MfaVerificationResultResponse
            {
                RequiresPasswordReset = true
            }, "Recovery successful. Please set a new password.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "VerifyRecoveryKeyAsync failed");
            return ApiResult<MfaVerificationResultResponse>.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult<List<UserSecurityQuestionResponse>>> GetRandomQuestionsAsync()
    {
        try
        {
            var user = await GetCurrentUserAsync();
            if (user is null)
            {
                return ApiResult<List<UserSecurityQuestionResponse>>.ResponseNotFound("User not found");
            }

            // Include loads the preset question so its text is available when the row has a
            // SecurityQuestionId.
            var questions = await _context.UserSecurityQuestions
                .Include(q => q.SecurityQuestion)
                .Where(q => q.UserId == user.Id)
                .ToListAsync();

            // With fewer than three stored questions the user cannot use this path; with more, a
            // subset is drawn.
            if (questions.Count < QuestionsToAsk)
            {
                return ApiResult<List<UserSecurityQuestionResponse>>.ResponseBadRequest(
                    "Security questions are not configured for this account.");
            }

            // Ordering by a fresh Guid shuffles the list in memory, so with five stored questions
            // each call returns some three of them, likely a different set each time.
            var picked = questions.OrderBy(_ => Guid.NewGuid()).Take(QuestionsToAsk).ToList();
            // Id is the UserSecurityQuestion row id, which VerifySecurityQuestionsAsync expects
            // back; a row without a preset id falls back to its custom text, or empty.
            var data = picked.Select(q => new UserSecurityQuestionResponse
            {
                Id = q.Id,
                QuestionText = q.SecurityQuestionId.HasValue
                    ? q.SecurityQuestion!.Text
                    : q.CustomQuestionText ?? string.Empty
            }).ToList();

            return ApiResult<List<UserSecurityQuestionResponse>>.ResponseSuccess(data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetRandomQuestionsAsync failed");
            return ApiResult<List<UserSecurityQuestionResponse>>.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult<MfaVerificationResultResponse>> VerifySecurityQuestionsAsync(
        VerifySecurityQuestionsRequest request)
    {
        try
        {
            // Requires exactly three answers; a null request or null list is rejected the same
            // way.
            if (request?.Answers == null || request.Answers.Count != 3)
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseBadRequest(
                    $"Exactly {QuestionsToAsk} answers are required.");
            }

            var user = await GetCurrentUserAsync();
            if (user is null)
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseNotFound("User not found");
            }

            // Distinct catches repeated ids, for example [7, 7, 9] becomes [7, 9], count 2, and is
            // rejected.
            var requestedIds = request.Answers.Select(a => a.UserSecurityQuestionId).Distinct().ToList();
            if (requestedIds.Count != 3)
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseBadRequest("Duplicate question entries are not allowed.");
            }

            // Filtering by UserId means ids belonging to another user are not found, which drops
            // the count below three.
            var stored = await _context.UserSecurityQuestions
                .Where(q => q.UserId == user.Id && requestedIds.Contains(q.Id))
                .ToListAsync();

            if (stored.Count != 3)
            {
                return ApiResult<MfaVerificationResultResponse>.ResponseBadRequest("One or more questions could not be located.");
            }

            // All answers must match; the first failure returns without saving and without saying
            // which answer was wrong.
            foreach (var ans in request.Answers)
            {
                // First cannot fail here because all three distinct ids were found in stored.
                var entity = stored.First(q => q.Id == ans.UserSecurityQuestionId);
                // An empty answer is rejected before hashing; others are normalized by
                // MfaSharedHelpers.NormalizeAnswer before comparison with the stored hash.
                if (string.IsNullOrEmpty(ans.Answer) ||
                    !_hashService.Compare(MfaSharedHelpers.NormalizeAnswer(ans.Answer), entity.AnswerHash))
                {
                    return ApiResult<MfaVerificationResultResponse>.ResponseBadRequest(
                        "One or more answers are incorrect.");
                }
            }

            // Unlike the recovery-key path, this does not reset AccessFailuresCount or
            // LockExpiresAt.
            user.LastMfaVerifiedAt = _dateTime.Now;
            user.MustChangePassword = true;
            user.UpdatedAt = _dateTime.Now;
            await _context.SaveChangesAsync();

            return ApiResult<MfaVerificationResultResponse>.ResponseSuccess(new MfaVerificationResultResponse
            {
                RequiresPasswordReset = true
            }, "Security questions verified. Please set a new password.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "VerifySecurityQuestionsAsync failed");
            return ApiResult<MfaVerificationResultResponse>.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult> ResetPasswordAfterRecoveryAsync(ResetPasswordAfterRecoveryRequest request)
    {
        try
        {
            if (request == null || string.IsNullOrEmpty(request.NewPassword) || string.IsNullOrEmpty(request.ConfirmPassword))
            {
                return ApiResult.ResponseBadRequest("Password and confirmation are required.");
            }

            // Ordinal comparison, so the two entries must match exactly, including case.
            if (!string.Equals(request.NewPassword, request.ConfirmPassword, StringComparison.Ordinal))
            {
                return ApiResult.ResponseBadRequest("Passwords do not match.");
            }

            // Strength is checked before the user is loaded, so a weak password fails without
            // touching the database.
            var strengthError = ValidatePasswordStrength(request.NewPassword);
            if (strengthError != null)
            {
                return ApiResult.ResponseBadRequest(strengthError);
            }

            var user = await GetCurrentUserAsync();
            if (user is null)
            {
                return ApiResult.ResponseNotFound("User not found");
            }

            // The reset is allowed only while MustChangePassword is set, for example by
            // VerifyRecoveryKeyAsync or VerifySecurityQuestionsAsync.
            if (!user.MustChangePassword)
            {
                return ApiResult.ResponseBadRequest("No pending password reset.");
            }

            user.HashedPassword = _hashService.Hash(request.NewPassword);
            // Clearing the flag makes a second call fail with "No pending password reset."
            user.MustChangePassword = false;
            user.UpdatedAt = _dateTime.Now;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Password updated.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ResetPasswordAfterRecoveryAsync failed");
            return ApiResult.ResponseServerError(ex.Message);
        }
    }

    /// <summary>
    /// Returns the message for the first rule that fails, or null when all pass; for example
    /// "Abcdefghijk1" has 12 characters, an uppercase letter and a digit but is all letters and
    /// digits, so it gets the special-character message, while "Abcdefghijk1!" passes.
    /// </summary>
    private static string? ValidatePasswordStrength(string password)
    {
        if (password.Length < 12) return "Password must be at least 12 characters.";
        if (!password.Any(char.IsUpper)) return "Password must contain at least one uppercase letter.";
        if (!password.Any(char.IsDigit)) return "Password must contain at least one number.";
        // Any character that is neither a letter nor a digit, including a space, counts as
        // special.
        if (password.All(char.IsLetterOrDigit)) return "Password must contain at least one special character.";
        return null;
    }

    /// <summary>
    /// Shared loader used by every public method; a null result becomes a not-found response.
    /// </summary>
    private Task<User?> GetCurrentUserAsync() => MfaSharedHelpers.LoadCurrentUserAsync(_context, _currentUser);
}
