/*
 * Contract for MFA verification paths: TOTP codes, recovery keys, and security questions, plus a
 * password reset tied to recovery. Recovery-key and question checks return a result object, while
 * TOTP and reset return bare success or failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using elralin.Application.Requests.Mfa;
using elralin.Application.Responses.Mfa;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface IMfaVerificationService : IAppService
    {
        Task<ApiResult> VerifyTotpAsync(VerifyTotpRequest request);
        Task<ApiResult<MfaVerificationResultResponse>> VerifyRecoveryKeyAsync(VerifyRecoveryKeyRequest request);
        /// <summary>
        /// Takes no arguments, so the user whose questions are drawn comes from the call context.
        /// </summary>
        Task<ApiResult<List<UserSecurityQuestionResponse>>> GetRandomQuestionsAsync();
        Task<ApiResult<MfaVerificationResultResponse>> VerifySecurityQuestionsAsync(VerifySecurityQuestionsRequest request);
        Task<ApiResult> ResetPasswordAfterRecoveryAsync(ResetPasswordAfterRecoveryRequest request);
    }
}
