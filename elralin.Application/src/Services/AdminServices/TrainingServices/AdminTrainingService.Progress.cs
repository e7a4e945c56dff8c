/*
 * Builds a paged list of per-learner progress for one training of a given category, limited to
 * trainings owned by the caller's parent account. Control runs from request and session checks,
 * through resolving the parent ID, to an EF Core query over assigned modules. One page of modules
 * is loaded, grouped by learner and mapped with the caller's timezone, date and time formats. Any
 * exception is logged and returned as a server-error result rather than thrown.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;
using elralin.Shared.Responses;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {

        public async Task<ApiResult<PagedResult<TrainingProgressListResponse>>> GetProgressRecordsAsync(GetAllTrainingProgressRequest request, Guid id, TrainingCategoryEnum type)
        {
            try
            {
                // A null request is rejected before any session or database work, since paging
                // values come from it.
                if (request is null)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseBadRequest("Request cannot be null.");

                var userInfo = _currentUser.GetCurrentUser();
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                if (userInfo?.Id == Guid.Empty)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseUnauthorized("No active user session found. Please log in to continue.");
                // The session's user must still exist in the database, not just in the token.
                if (await _context.Users.AsNoTracking().FirstOrDefaultAsync(query => query.Id == userInfo!.Id) is null)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseUnauthorized("User not found.");

                // Ownership is checked against the parent's ID, so users under the same parent see
                // the same trainings.
                var parentId = await _extractParent.GetParentIdAsync(userInfo!.Id);
                if (parentId == Guid.Empty)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseNotFound("Parent ID not found for the user.");

                // Category is matched on underlying integer values, so the entity's category enum
                // and TrainingCategoryEnum must share numbering.
                var query = _context.AssignedTrainingModules
                    .AsNoTracking()
                    .Where(x => x.AssignedTraining.TrainingId == id && (int)x.AssignedTraining.Training.Category == (int)type)
                    .Where(x => x.AssignedTraining.Training.UserId == parentId)
                    .Include(x => x.AssignedTraining)
                    .ThenInclude(x => x.AssignedTo)
                    .Include(q => q.AssignedAssessments);

                // Paging applies to module rows before grouping, so a page of 10 modules for 3
                // learners yields 3 entries, and TotalCount counts modules, not learners.
                var courses = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page is reported as not found, not as an empty success.
                if (courses is null || courses.Items?.Any() != true)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseNotFound("No assigned modules found.");

                // Learners whose mapped progress comes back null are dropped from the page.
                var response = new PagedResult<TrainingProgressListResponse>(courses.Items.GroupBy(x => x.AssignedTraining.AssignedToId).Select(x =>
                {
                    return x.ProgressResponse(userTimezone, userDateFormat, userTimeFormat);
                }).Where(x => x != null).ToList(), courses.TotalCount, request.PageNumber, request.PageSize);

                return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                // The exception message is both logged and passed back in the error response.
                _logger.LogError(ex,
                    "GetProgressRecordsAsync failed for Training {TrainingId}, Type {Type}: {Message}",
                    id, type, ex.Message);
                return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseServerError($"An error occurred: {ex.Message}");
            }
        }
    }
}
