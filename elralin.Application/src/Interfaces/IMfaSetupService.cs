using elralin.Application.Requests.Mfa;
using elralin.Application.Responses.Mfa;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces;

/// <summary>
/// Service for MFA setup operations: TOTP enrollment, recovery keys, and security questions.
/// </summary>
public interface IMfaSetupService : IAppService
{
    /// <summary>
    /// Start TOTP setup: generate secret + provisioning URI + QR code.
    /// Does NOT activate TOTP yet — user must verify a valid code first.
    /// </summary>
    Task<ApiResult<MfaTotpSetupResponse>> StartTotpSetupAsync();

    /// <summary>
    /// Verify a TOTP code from the authenticator app. If valid, marks TOTP as active.
    /// </summary>
    Task<ApiResult> VerifyTotpSetupAsync(MfaVerifyTotpSetupRequest request);

    /// <summary>
    /// Issue a new recovery key. Invalidates any existing active key.
    /// Returns the one-time plaintext key (never stored).
    /// </summary>
    Task<ApiResult<RecoveryKeyResponse>> IssueRecoveryKeyAsync();

    /// <summary>
    /// Confirm the user has saved the recovery key to their vault.
    /// </summary>
    Task<ApiResult> ConfirmRecoveryKeySavedAsync();

    /// <summary>
    /// Get all active security questions from the catalog.
    /// </summary>
    Task<ApiResult<List<SecurityQuestionCatalogItemResponse>>> GetCatalogQuestionsAsync();

    /// <summary>
    /// Save user's selected and answered security questions.
    /// </summary>
    Task<ApiResult> SaveSecurityQuestionsAsync(SaveSecurityQuestionsRequest request);
}
