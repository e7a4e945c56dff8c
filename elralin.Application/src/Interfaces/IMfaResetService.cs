/*
 * Declares two admin calls aimed at another user by Guid: generating an MFA reset passkey and
 * reading that user's reset history.
 */
using elralin.Application.Requests.Mfa;
using elralin.Application.Responses.Mfa;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces;

/// <summary>
/// Application service for admin-initiated MFA resets.
/// </summary>
public interface IMfaResetService : IAppService
{
    /// <summary>
    /// The target user is passed separately from the request body, so the body holds only the
    /// admin's reset options.
    /// </summary>
    Task<ApiResult<MfaResetPasskeyResponse>> GenerateResetPasskeyAsync(
        Guid targetUserId,
        AdminGenerateMfaResetPasskeyRequest request);

    Task<ApiResult<MfaResetHistoryResponse>> GetResetHistoryAsync(Guid targetUserId);
}
