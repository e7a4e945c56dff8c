/*
 * Contract for viewing and updating the caller's settings.
 */
using System.Threading.Tasks;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface ISettingService : IAppService
    {
        Task<ApiResult<ViewSettingResponse>> ViewSettingAsync();
        /// <summary>
        /// The update returns a TokenResponse rather than the settings, so a settings change yields
        /// a token result.
        /// </summary>
        Task<ApiResult<TokenResponse>> UpdateSettingAsync(UpdateSettingRequest request);
    }
}
