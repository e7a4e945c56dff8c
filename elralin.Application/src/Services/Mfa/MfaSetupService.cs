/*
 * Drives MFA enrollment for the signed-in user. A TOTP secret is generated and returned without
 * being stored, and it is persisted only when the client sends it back with a valid code. Admin
 * users then receive a recovery key, of which only a hash is kept, and confirm they saved it.
 * Finally they store hashed answers to at least three security questions, which marks setup
 * complete; sub-users are complete after the authenticator step. Each step reloads the current
 * user through the shared helper and checks flags set by earlier steps, and every method logs
 * exceptions and returns a server-error result with the message.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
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

public class MfaSetupService : IMfaSetupService, IAppService
{
    /// <summary>
    /// Lower bound on submitted questions; SaveSecurityQuestionsAsync rejects requests with fewer
    /// entries.
    /// </summary>
    private const int MinSecurityQuestions = 3;
    /// <summary>
    /// Used when configuration has no Mfa:Issuer value, and passed as the issuer when building the
    /// provisioning URI.
    /// </summary>
    private const string IssuerDefault = "EzEltaVik";

    private readonly DatabaseContext _context;
    private readonly ICurrentUserProvider _currentUser;
    private readonly IMfaTotpService _totp;
    private readonly IHashService _hashService;
    private readonly IDateTimeService _dateTime;
    private readonly IConfiguration _configuration;
    private readonly ILogger<MfaSetupService> _logger;

    public MfaSetupService(
        DatabaseContext context,
        ICurrentUserProvider currentUser,
        IMfaTotpService totp,
        IHashService hashService,
        IDateTimeService dateTime,
        IConfiguration configuration,
        ILogger<MfaSetupService> logger)
    {
        _context = context;
        _currentUser = currentUser;
        _totp = totp;
        _hashService = hashService;
        _dateTime = dateTime;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<ApiResult<MfaTotpSetupResponse>> StartTotpSetupAsync()
    {
        try
        {
            var user = await GetCurrentUserAsync();
            if (user == null) return ApiResult<MfaTotpSetupResponse>.ResponseNotFound("User not found");

            // The secret is not saved here; the client must return it to VerifyTotpSetupAsync, so
            // calling this again simply yields a new, independent secret.
            var secret = _totp.GenerateSecret();
            var issuer = _configuration["Mfa:Issuer"] ?? IssuerDefault;
            // A user without an email address is labelled by their id in the authenticator entry.
            var accountLabel = user.Email?.Address ?? user.Id.ToString();
            var otpAuthUri = _totp.BuildProvisioningUri(secret, accountLabel, issuer);
            var qrDataUrl = _totp.GenerateQrCodeDataUrl(otpAuthUri);

            return ApiResult<MfaTotpSetupResponse>.ResponseSuccess(new MfaTotpSetupResponse
            {
                Secret = secret,
                ProvisioningUri = otpAuthUri,
                QrCodeDataUrl = qrDataUrl,
            }, "TOTP setup payload generated");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "StartTotpSetupAsync failed");
            return ApiResult<MfaTotpSetupResponse>.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult> VerifyTotpSetupAsync(MfaVerifyTotpSetupRequest request)
    {
        try
        {
            // Inputs are checked before the user lookup, so a blank secret or code is rejected
            // without touching the database.
            if (string.IsNullOrWhiteSpace(request.Secret) || string.IsNullOrWhiteSpace(request.Code))
                return ApiResult.ResponseBadRequest("Secret and code are required.");

            var user = await GetCurrentUserAsync();
            if (user == null) return ApiResult.ResponseNotFound("User not found");

            // Only a code that matches the client-supplied secret lets that secret be stored,
            // showing the authenticator app holds the same secret.
            if (!_totp.VerifyCode(request.Secret, request.Code))
                return ApiResult.ResponseBadRequest("Verification code is invalid.");

            // These changes are tracked on the loaded entity and written by the single
            // SaveChangesAsync below.
            user.AuthenticatorKey = request.Secret;
            user.AuthenticatorType = AuthenticatorTypeEnum.Google;
            user.IsTwoFactorEnabled = true;
            user.UpdatedAt = _dateTime.Now;

            // For sub-users, linking the authenticator completes MFA setup.
            if (user.ParentId.HasValue) {
                // Users without a parent stay incomplete here; SaveSecurityQuestionsAsync is the
                // step that sets these flags for them.
                user.IsMfaSetupComplete = true;
                user.MfaSetupCompletedAt = _dateTime.Now;
            }

            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("Authenticator linked.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "VerifyTotpSetupAsync failed");
            return ApiResult.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult<RecoveryKeyResponse>> IssueRecoveryKeyAsync()
    {
        try
        {
            var user = await GetCurrentUserAsync();
            if (user == null) return ApiResult<RecoveryKeyResponse>.ResponseNotFound("User not found");

            // The admin check and IsTwoFactorEnabled must both pass before a key is created, so
            // this step can only follow a verified authenticator.
            if (!await MfaRoleHelper.IsAdminAsync(_context, user.Id))
                return ApiResult<RecoveryKeyResponse>.ResponseBadRequest("Recovery key is only for admin users.");

            if (!user.IsTwoFactorEnabled)
                return ApiResult<RecoveryKeyResponse>.ResponseBadRequest("Complete TOTP setup before issuing a recovery key.");

            // Only the hash is persisted and the plain key is returned once; reissuing replaces
            // the old hash and resets IsRecoveryKeySaved, so the user must confirm again before
            // saving security questions.
            var plain = MfaSharedHelpers.GenerateRecoveryKey();
            user.RecoveryKeyHash = _hashService.Hash(plain);
            user.IsRecoveryKeySaved = false;
            user.UpdatedAt = _dateTime.Now;
            await _context.SaveChangesAsync();

            return ApiResult<RecoveryKeyResponse>.ResponseSuccess(
                new RecoveryKeyResponse { RecoveryKey = plain },
                "Recovery key issued. Store it safely — it will not be shown again.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "IssueRecoveryKeyAsync failed");
            return ApiResult<RecoveryKeyResponse>.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult> ConfirmRecoveryKeySavedAsync()
    {
        try
        {
            var user = await GetCurrentUserAsync();
            if (user == null) return ApiResult.ResponseNotFound("User not found");

            if (!await MfaRoleHelper.IsAdminAsync(_context, user.Id))
                return ApiResult.ResponseBadRequest("Recovery key is only for admin users.");

            // An empty hash means IssueRecoveryKeyAsync never stored a key for this user, so there
            // is nothing to confirm.
            if (string.IsNullOrEmpty(user.RecoveryKeyHash))
                return ApiResult.ResponseBadRequest("No recovery key has been issued.");

            user.IsRecoveryKeySaved = true;
            user.UpdatedAt = _dateTime.Now;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Recovery key confirmed saved.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ConfirmRecoveryKeySavedAsync failed");
            return ApiResult.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult<List<SecurityQuestionCatalogItemResponse>>> GetCatalogQuestionsAsync()
    {
        try
        {
            // Lists only active, non-deleted catalog questions in SortOrder; an empty catalog
            // returns an empty list, not an error.
            var questions = await _context.SecurityQuestions
                .Where(q => q.IsActive && !q.IsDeleted)
                .OrderBy(q => q.SortOrder)
                .Select(q => new SecurityQuestionCatalogItemResponse
                {
                    Id = q.Id,
                    Text = q.Text,
                    SortOrder = q.SortOrder,
                })
                .ToListAsync();

            return ApiResult<List<SecurityQuestionCatalogItemResponse>>.ResponseSuccess(questions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetCatalogQuestionsAsync failed");
            return ApiResult<List<SecurityQuestionCatalogItemResponse>>.ResponseServerError(ex.Message);
        }
    }

    public async Task<ApiResult> SaveSecurityQuestionsAsync(SaveSecurityQuestionsRequest request)
    {
        try
        {
            // A null request or null list is treated the same as too few questions.
            if (request?.Questions == null || request.Questions.Count < MinSecurityQuestions)
                return ApiResult.ResponseBadRequest($"At least {MinSecurityQuestions} security questions are required.");

            // Every entry needs an answer, and entries without a catalog id need their own
            // question text; the first failing entry ends validation.
            foreach (var q in request.Questions)
            {
                if (string.IsNullOrWhiteSpace(q.Answer))
                    return ApiResult.ResponseBadRequest("Every question must have an answer.");
                if (!q.QuestionId.HasValue && string.IsNullOrWhiteSpace(q.CustomQuestion))
                    return ApiResult.ResponseBadRequest("Custom questions must include the question text.");
            }

            var user = await GetCurrentUserAsync();
            if (user == null) return ApiResult.ResponseNotFound("User not found");

            // The checks run in order: admin, then TOTP enabled, then recovery key confirmed, so
            // each rejection names the earliest unmet step.
            if (!await MfaRoleHelper.IsAdminAsync(_context, user.Id))
                return ApiResult.ResponseBadRequest("Security questions are only for admin users.");

            if (!user.IsTwoFactorEnabled)
                return ApiResult.ResponseBadRequest("Complete TOTP setup before saving security questions.");

            if (!user.IsRecoveryKeySaved)
                return ApiResult.ResponseBadRequest("Confirm your recovery key is saved before continuing.");

            // Duplicates are collapsed before the lookup; for ids [5, 5, 7] the list is [5, 7] and
            // the query must find exactly two available questions, otherwise some id is unknown,
            // inactive or deleted.
            var validCatalogIds = request.Questions
                .Where(q => q.QuestionId.HasValue)
                .Select(q => q.QuestionId!.Value)
                .Distinct()
                .ToList();

            if (validCatalogIds.Count > 0)
            {
                var found = await _context.SecurityQuestions
                    .Where(q => validCatalogIds.Contains(q.Id) && q.IsActive && !q.IsDeleted)
                    .Select(q => q.Id)
                    .ToListAsync();
                if (found.Count != validCatalogIds.Count)
                    return ApiResult.ResponseBadRequest("One or more selected questions are no longer available.");
            }

            // Saving replaces the whole set: old rows are removed and new ones added, and both
            // take effect in the same SaveChangesAsync call.
            var existing = await _context.UserSecurityQuestions
                .Where(q => q.UserId == user.Id)
                .ToListAsync();
            if (existing.Count > 0)
                _context.UserSecurityQuestions.RemoveRange(existing);

            var sort = 0;
            // SortOrder follows request order starting at 0; catalog entries store the id and no
            // text, while custom entries store trimmed text and a null id. Answers are trimmed
            // before hashing, so " Blue " and "Blue" give the same hash input, while case is kept.
            foreach (var item in request.Questions)
            {
                _context.UserSecurityQuestions.Add(new UserSecurityQuestion
                {
                    UserId = user.Id,
                    SecurityQuestionId = item.QuestionId,
                    CustomQuestionText = item.QuestionId.HasValue ? null : item.CustomQuestion!.Trim(),
                    AnswerHash = _hashService.Hash(MfaSharedHelpers.NormalizeAnswer(item.Answer)),
                    SortOrder = sort++,
                    CreatedAt = _dateTime.Now,
                });
            }

            user.IsSecurityQuestionsSet = true;
            user.IsMfaSetupComplete = true;
            user.MfaSetupCompletedAt = _dateTime.Now;
            user.UpdatedAt = _dateTime.Now;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Security questions saved.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SaveSecurityQuestionsAsync failed");
            return ApiResult.ResponseServerError(ex.Message);
        }
    }

    /// <summary>
    /// Each public method calls this afresh, since the service keeps no user between calls.
    /// </summary>
    private Task<User?> GetCurrentUserAsync() =>
        MfaSharedHelpers.LoadCurrentUserAsync(_context, _currentUser);
}
