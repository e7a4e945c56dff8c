/*
 * Admin contract for writing and reading reminder settings.
 */
using elralin.Application.Requests.AdminRequests.ReminderRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces
{
    public interface IAdminReminderService : IAppService
    {
        Task<ApiResult> UpdateReminderSettingAsync(UpdateReminderRequest request);

        /// <summary>
        /// Settings are keyed by both reminder type and entity id, so the same entity can hold one
        /// setting per reminder type.
        /// </summary>
        Task<ApiResult<ViewReminderResponse>> FetchReminderSettingsAsync(ReminderTypeEnum reminderType, Guid entityId);
    }
}
