/*
 * Declares the request-level OTP flow: sending a code, verifying a code, and marking MFA as
 * verified, the last of which takes no arguments.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.Common;
using elralin.Shared.Result;
using System.Threading.Tasks;

namespace elralin.Application.Interfaces.common;

public interface IOtpManagerService : IAppService
{
    Task<ApiResult> SendOtpAsync(SendOtpRequest request);
    Task<ApiResult> VerifyOtpAsync(VerifyOtpRequest request);
    Task<ApiResult> MarkMfaVerifiedAsync();
}
