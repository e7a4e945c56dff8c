/*
 * Lists a training's audit-log history and soft-deletes a training, both limited to records owned
 * by the caller's parent account. Each method reads the current user from the session, checks that
 * the user exists in the database, then resolves a parent id and filters by that id, the training
 * category and the training id. The history method pages logs newest first, maps them with
 * AutoMapper and rewrites the display times using the timezone and formats read from the JWT. Both
 * methods catch any exception, log it and return a server-error result carrying the inner
 * exception's message when present.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore; 
using Microsoft.Extensions.Logging; 
using PuppeteerSharp;
using PuppeteerSharp.Media;

using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;

using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;

using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services; // JWT & Timezone helpers
using elralin.Infrastructure.Security.CurrentUserExtract;

using elralin.Application.Interfaces.TrainingCategoryInfo;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    /// <summary>
    /// Checks run in a fixed order before any log query: a missing user gives Unauthorized, a
    /// category without attestation support gives Forbidden, and an empty or non-GUID id gives
    /// BadRequest.
    /// </summary>
    public async Task<ApiResult<PagedResult<TrainingHistoryListResponse>>> GetAllHistoryAsync(
        GetAllTrainingHistoryRequest request,
        TrainingCategoryEnum type)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user == null)
            {
                return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue."
                );
            }

            if (!_metadataFactory.GetMetadata(type).SupportsAttestation)
            {
                return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseForbidden(
                    "Training history is only available for Policies and Procedures."
                );
            }

            if (string.IsNullOrWhiteSpace(request.Id))
            {
                return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseBadRequest(
                    "Training ID is required."
                );
            }

            if (!Guid.TryParse(request.Id, out var trainingId))
            {
                return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseBadRequest(
                    "Invalid training ID format."
                );
            }

            // Logs are matched on the parent id returned here, not on the caller's own id.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Include loads the related Training so the category and id filters can reach it.
            // Distinct runs before the newest-first ordering, and paging uses the request's page
            // number and size.
            var pagedResult = await _context.TrainingAuditLogs
                .Include(x => x.Training)
                .Where(q =>
                    q.UserId == parentId &&
                    q.Training.Category == type &&
                    q.Training.Id == trainingId)
                .Distinct()
                .AsQueryable()
                .OrderByDescending(q => q.CreatedAt)
                .ToPagedResultAsync(
                    request.PageNumber,
                    request.PageSize
                );

            // An empty page is reported as NotFound rather than an empty success, including a page
            // number past the last page.
            if (pagedResult.Items.Count == 0)
            {
                return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseNotFound(
                    "No trainings found on the server!"
                );
            }

            // Any of these three values may be null, and each falls back to a default below.
            var timezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();

            var mappedItems = _mapper.Map<List<TrainingHistoryListResponse>>(pagedResult.Items);

            // Entities and DTOs are paired by index, which relies on the mapper keeping list
            // order. The double bound stops the loop at the shorter list.
            for (int i = 0; i < pagedResult.Items.Count && i < mappedItems.Count; i++)
            {
                var entity = pagedResult.Items[i];
                var dto = mappedItems[i];

                // A CreatedAt left at its default value is not converted, so the DTO keeps
                // whatever the mapper set for these fields.
                if (entity.CreatedAt != default)
                {
                    // ConvertToLocalTime expects the Timezone ID string
                    var utcTime = entity.CreatedAt;
                    var localTime = _timezoneHelper.ConvertToLocalTime(utcTime, timezone ?? "America/Los_Angeles");

                    // Format for display
                    dto.PublishedAt = localTime.ToString((dateFormat ?? "MM/dd/yyyy") + " " + (timeFormat ?? "hh:mm tt"));
                    dto.PublishedAtDate = localTime.ToString(dateFormat ?? "MM/dd/yyyy");
                    // With the default format, a local time of 14:05 becomes "02:05 PM", and
                    // PublishedAt joins the date and time strings with a single space.
                    dto.PublishedAtTime = localTime.ToString(timeFormat ?? "hh:mm tt");
                }
            }

            // The page is rebuilt with the mapped DTOs, but TotalCount still comes from the query,
            // so the paging details cover all matching logs.
            var response = new PagedResult<TrainingHistoryListResponse>(
                mappedItems,
                pagedResult.TotalCount,
                request.PageNumber,
                request.PageSize
            );

            return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            // The log records the category and the message, while the caller receives only the
            // message text.
            _logger.LogError(ex, "GetAllHistoryAsync failed for Type {Type}: {Message}", type, ex.Message);
            return ApiResult<PagedResult<TrainingHistoryListResponse>>.ResponseServerError(
                ex.InnerException?.Message ?? ex.Message
            );
        }
    }



    /// <summary>
    /// Performs a soft delete: the row stays and only IsDeleted changes. A training owned by
    /// another parent or filed under another category returns NotFound.
    /// </summary>
    public async Task<ApiResult> DeleteTrainingAsync(Guid id, TrainingCategoryEnum type)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            // 1. Enforce Auth
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue."
                );
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // 2. Fetch Training (Filtered by Type)
            var training = await _context.Trainings
                .Where(q => q.UserId == parentId && q.Id == id && q.Category == type)
                .FirstOrDefaultAsync();

            if (training == null)
            {
                return ApiResult.ResponseNotFound(
                    "No training found on the server!"
                );
            }

            // 3. Soft Delete (Mark as deleted but keep in history)
            if (training.IsDeleted)
            {
                // A repeated delete returns Conflict, and nothing is saved again.
                return ApiResult.ResponseConflict(
                    "The training has already been deleted."
                );
            }

            // The context tracks this change, and it reaches the database only when
            // SaveChangesAsync runs.
            training.IsDeleted = true;

            // 4. Save Changes
            await _context.SaveChangesAsync();

            // The title comes from the entity loaded above, so it matches the stored training.
            return ApiResult.ResponseSuccess(
                $"You have successfully deleted the training '{training.Title}'!"
            );
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "DeleteTrainingAsync failed for Training {TrainingId}, Type {Type}: {Message}",
                id,
                type,
                ex.Message
            );

            // Uses the inner exception's message when there is one, otherwise the outer message.
            return ApiResult.ResponseServerError(
                ex.InnerException?.Message ?? ex.Message
            );
        }
    }
}
