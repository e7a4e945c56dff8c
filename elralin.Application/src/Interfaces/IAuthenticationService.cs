/*
 * Declares the account lifecycle calls: sign-in, token refresh, registration, account
 * verification, password reset by email, and logout. Each returns an ApiResult, and only the
 * token-producing calls carry a payload.
 */
using elralin.Application.Requests.AuthRequests;
using elralin.Application.Requests.AuthRequests.AccountVerification;
using elralin.Application.Requests.AuthRequests.ForgotPasswordValidator;
using elralin.Application.Requests.AuthRequests.LoginValidator;
using elralin.Application.Requests.AuthRequests.RefreshTokenValidator;
using elralin.Application.Requests.AuthRequests.RegisterValidator;
using elralin.Application.Requests.AuthRequests.ResetPasswordValidator;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface IAuthenticationService : IAppService
    {
        /// <summary>
        /// Sign-in, refresh and registration all return the same TokenResponse shape, so one
        /// client-side handler can store tokens from any of them.
        /// </summary>
        Task<ApiResult<TokenResponse>> AuthenticateAsync(LogInRequest request);
        Task<ApiResult<TokenResponse>> RefreshTokenAsync(RefreshTokenRequest request);

        /// <summary>
        /// Registration returns tokens rather than a bare result, so a successful call hands the
        /// caller a session as well as an account.
        /// </summary>
        Task<ApiResult<TokenResponse>> RegisterAsync(CustomRegisterRequest request);

        /// <summary>
        /// Verification and password reset each split into a send-email call and a completion call,
        /// and the completion call takes its own request type.
        /// </summary>
        Task<ApiResult> ResendAccountVerificationEmailAsync(ResendAccountVerificationEmailRequest request);
        Task<ApiResult> VerifyAccountAsync(AccountVerificationRequest request);

        Task<ApiResult> SendResetPasswordEmailAsync(ForgotPasswordRequest request);
        Task<ApiResult> ResetPasswordAsync(ResetPasswordRequest request);

        /// <summary>
        /// Takes only the user's Guid, not a token.
        /// </summary>
        Task<ApiResult> LogoutAsync(Guid userId);
    }
}
