/*
 * Declares three authenticator-app calls: fetching a key, adding an authenticator, and removing
 * one. Fetching and removing share the ProfileUserIdRequest input.
 */
using System.Threading.Tasks;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces;

public interface IMfaAuthenticatorInterface : IAppService
{
    Task<ApiResult<MfaAuthenticatorTokenResponse>> GetAuthenticatorKeyAsync(ProfileUserIdRequest request);
    Task<ApiResult> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request);
    Task<ApiResult> RemoveAuthenticatorAsync(ProfileUserIdRequest request);
}
