/*
 * Contract for the caller's profile and security settings. It covers profile read, update, picture
 * change and delete, password change, MFA switches, MFA toggle history, and MFA and logout session
 * configuration.
 */
using elralin.Application.Requests.Profile;
using elralin.Application.Responses.Profile;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;


namespace elralin.Application.Interfaces
{
    public interface IProfileService : IAppService
    {
        /// <summary>
        /// Profile and picture updates both return the refreshed ProfileResponse.
        /// </summary>
        Task<ApiResult<ProfileResponse>> UpdateProfile(ProfileUpdateRequest request);
        Task<ApiResult<ProfileResponse>> GetProfile();
        Task<ApiResult> DeleteProfile();
        Task<ApiResult> ChangePassword(ProfileChangePasswordRequest request);
        Task<ApiResult<ProfileResponse>> UpdateProfilePicture(ProfilePictureUpdateRequest request);

        Task<ApiResult> ToggleEnforcedMfa(ToggleMfaRequest request);
        /// <summary>
        /// Enable and disable share the same request type and differ only by which call is made.
        /// </summary>
        Task<ApiResult> EnableMfa(EnableDisableMfaRequest request);
        Task<ApiResult> DisableMfa(EnableDisableMfaRequest request);
        Task<ApiResult> Update2FaEnabledAsync(Update2FaEnabledRequest request);
        /// <summary>
        /// The only member taking a user id; the others carry no explicit user parameter.
        /// </summary>
        Task<ApiResult<MfaToggleHistoryResponse>> GetMfaToggleHistoryAsync(Guid targetUserId);
        
        /// <summary>
        /// MFA session and logout session settings are configured by separate requests.
        /// </summary>
        Task<ApiResult> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request);
        Task<ApiResult> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request);
    }
}
