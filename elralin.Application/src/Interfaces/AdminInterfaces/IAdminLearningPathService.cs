/*
 * Admin contract for learning paths. It covers creation, assignment, linking and unlinking an
 * assessment, paged listing, detail and edit views, updates, delete and recover, per-path reminder
 * settings, and paged per-path records.
 */
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces.AdminInterfaces
{
    public interface IAdminLearningPathService : IAppService
    {
        Task<ApiResult> CreateAsync(CreateLearningPathRequest request);

        Task<ApiResult> AssignAsync(AssignLearningPathRequest request);

        /// <summary>
        /// Linking takes a request object, but unlinking below needs only the learning path id, so
        /// a link is identified by the path alone.
        /// </summary>
        Task<ApiResult> LinkAssessmentAsync(LinkAssessmentWithLearningPathRequest request);

        Task<ApiResult> UnlinkAssessmentAsync(Guid learningPathId);

        Task<ApiResult<PagedResult<LearningPathListResponse>>> GetAllAsync(GetLearningPathsRequest request);

        Task<ApiResult<AdminLearningPathDetailViewResponse>> GetLearningPathDetailsAsync(Guid id);
        Task<ApiResult> UpdateAsync(Guid id, UpdateLearningPathRequest request);
        /// <summary>
        /// The id-only overload has no request body; what it updates is decided by the
        /// implementation from the id.
        /// </summary>
        Task<ApiResult> UpdateAsync(Guid id);

        Task<ApiResult> DeleteAsync(Guid id);

        Task<ApiResult> RecoverAsync(Guid id);

        /// <summary>
        /// Reminder settings are written through a request and read back by learning path id with
        /// the fetch call below.
        /// </summary>
        Task<ApiResult> UpdateLearningPathReminderSettingAsync(UpdateLearningPathReminderRequest request);

        Task<ApiResult<ViewLearningPathReminderResponse>> FetchLearningPathReminderSettingsAsync(Guid learningPathId);

        Task<ApiResult<LearningPathEditDetailResponse>> GetLearningPathForEditAsync(Guid id);
        /// <summary>
        /// Records are scoped by the path id and paged and filtered by the separate request.
        /// </summary>
        Task<ApiResult<PagedResult<LearningPathRecordsResponse>>> GetLearningPathRecordsAsync(Guid id, GetLearningPathRecordsRequest request);
    }
}
