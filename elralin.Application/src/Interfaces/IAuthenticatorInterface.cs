/*
 * Declares application operations that fetch an authenticator key, add an authenticator from a
 * request and remove it, each returning an ApiResult.
 */
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces;

public interface IAuthenticatorInterface : IAppService
{
    Task<ApiResult<AuthenticatorTokenResponse>> GetAuthenticatorKeyAsync();

    Task<ApiResult> AddAuthenticatorAsync(CreateAuthTokenRequest request);

    Task<ApiResult> RemoveAuthenticatorAsync();
}
