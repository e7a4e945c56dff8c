/*
 * Returns one page of learning paths for the admin screen, limited to those owned by the current
 * user's parent account. The method checks that the caller still has a user row and resolves the
 * parent id. It then builds one Entity Framework query that eager-loads the related creator,
 * assessment, trainings, assignees and categories. That query is narrowed by an optional
 * single-field search and an optional category filter, ordered, paged, and mapped to response
 * objects. Any exception is logged and returned as a server-error result instead of being thrown.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Extensions;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices;

public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
{
    /// <summary>
    /// Results come back in three ways: unauthorized when the caller's user row is missing, not
    /// found when the requested page is empty, or success with the mapped page and the total count.
    /// </summary>
    public async Task<ApiResult<PagedResult<LearningPathListResponse>>> GetAllAsync(
        GetLearningPathsRequest request
    )
    {
        try
        {
            // Extract some useful info
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();
            var userInfo = _currentUser.GetCurrentUser();
            // The id comes from the current session, so a session whose user row no longer exists
            // gets an unauthorized result before any learning path is read.
            var existingUser = await _context.Users.FirstOrDefaultAsync(query =>
                query.Id == userInfo.Id
            );

            if (existingUser is null)
            {
                return ApiResult<PagedResult<LearningPathListResponse>>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue."
                );
            }
            // The filter below matches on this parent id, not the caller's own id, so every user
            // under the same parent sees the same learning paths.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Start with base query for only determined entity
            var query = _context
                .LearningPaths.Include(q => q.CreatedBy)
                .Include(q => q.Assessment)
                .Include(q => q.LearningSequences)
                .ThenInclude(x => x.Training)
                .Include(q => q.LocationLearnings)
                .ThenInclude(q => q.Location)
                .Include(q => q.DepartmentLearnings)
                .ThenInclude(q => q.Department)
                .Include(q => q.TeamLearnings)
                .ThenInclude(q => q.Team)
                .Include(q => q.UserLearnings)
                .ThenInclude(q => q.User)
                .Include(q => q.LearningPathCategories)
                .ThenInclude(lpc => lpc.Category)
                .Where(q => q.UserId == parentId)
                .AsQueryable();

            // Handle Global Search Query
            if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetLearningPathsRequestQueryType.All)
            {
                // Only one field is searched per request; an empty SearchQuery or a QueryType of
                // All skips this block and leaves the query unfiltered.
                switch (request.QueryType)
                {
                    case GetLearningPathsRequestQueryType.Title:
                        query = query
                        .Where(lp => lp.Title.Contains(request.SearchQuery));
                    break;

                    case GetLearningPathsRequestQueryType.Description:
                        query = query
                            .Where(lp => lp.Description != null 
                            && lp.Description.Contains(request.SearchQuery));
                        break;

                    case GetLearningPathsRequestQueryType.VisibilityStatus:
                        // The match ignores case, so lowercase text selects the same enum member;
                        // text that names no member leaves the query unfiltered instead of
                        // returning nothing.
                        query = Enum.TryParse<LearningPathVisibilityStatusEnum>(
                            request.SearchQuery,
                            ignoreCase: true,
                            out var visibilityStatus
                        )
                        ? query.Where(lp => lp.VisibilityStatus == visibilityStatus)
                        : query;
                        break;

                    case GetLearningPathsRequestQueryType.CreatedBy:
                        // First and last names are joined with one space, so a search that spans
                        // the space, such as the end of a first name plus the start of a last
                        // name, still matches.
                        query = query
                            .Where(lp => lp.CreatedBy != null
                            && (lp.CreatedBy.FirstName + " " + lp.CreatedBy.LastName).Contains(request.SearchQuery));
                        break;

                    case GetLearningPathsRequestQueryType.CreatedAt:
                        // When the text parses as a date, only the calendar day is compared, so
                        // any time part in the search is ignored; otherwise the text is matched as
                        // a substring of CreatedAt's string form.
                        query = !DateTime.TryParse(request.SearchQuery, out var createdAt)
                            ? query
                            .Where(lp => lp.CreatedAt.ToString().Contains(request.SearchQuery))
                            : query
                            .Where(lp => lp.CreatedAt.Date == createdAt.Date);
                        break;

                        case GetLearningPathsRequestQueryType.UpdatedAt:
                        // Paths never updated have a null UpdatedAt and are excluded by both
                        // branches.
                        query = !DateTime.TryParse(request.SearchQuery, out var updatedAt)
                            ? query
                                .Where(lp => lp.UpdatedAt != null
                                && lp.UpdatedAt.ToString().Contains(request.SearchQuery))
                            : query
                                .Where(lp => lp.UpdatedAt != null 
                                && lp.UpdatedAt.Value.Date == updatedAt.Date);
                        break;

                        case GetLearningPathsRequestQueryType.AssigneeType:
                            query = Enum.TryParse<TrainingAssigneeTypeEnum>(
                                request.SearchQuery,
                                ignoreCase: true,
                                out var assigneeType
                            )
                        ? query.Where(lp => lp.AssigneeType == assigneeType)
                        : query;
                        break;

                    // Paths with no linked assessment never match this search.
                    case GetLearningPathsRequestQueryType.AssessmentName:
                        query = query
                            .Where(lp => lp.Assessment != null
                            && lp.Assessment.Title.Contains(request.SearchQuery));
                        break;

                    default:
                        query = query;
                        break;
                }
            }

            // Category links flagged IsDeleted count as absent in every branch below, so a path
            // whose only links are deleted counts as uncategorized.
            if (request.IsCategoryFilterEnabled)
            {
                // A null CategoryIds list and an empty one are treated the same.
                var hasCategoryIds = request.CategoryIds != null && request.CategoryIds.Any();
                if (request.UnCategorized && hasCategoryIds)
                {
                    // Both flags set: for example, with ids {3}, a path with no live category is
                    // kept, a path linked to 3 is kept, and a path linked only to 5 is dropped.
                    query = query.Where(lp =>
                        lp.LearningPathCategories == null ||
                        !lp.LearningPathCategories.Any(lpc => !lpc.IsDeleted) ||
                        lp.LearningPathCategories.Any(lpc => !lpc.IsDeleted && request.CategoryIds!.Contains(lpc.CategoryId))
                    );
                }
                else if (request.UnCategorized)
                {
                    query = query.Where(lp =>
                        lp.LearningPathCategories == null || !lp.LearningPathCategories.Any(lpc => !lpc.IsDeleted)
                    );
                }
                else if (hasCategoryIds)
                {
                    query = query.Where(lp =>
                        lp.LearningPathCategories != null &&
                        lp.LearningPathCategories.Any(lpc => !lpc.IsDeleted && request.CategoryIds!.Contains(lpc.CategoryId))
                    );
                }
                else
                {
                    // With the filter on but neither flag nor ids given, only paths with at least
                    // one live category remain.
                    query = query.Where(lp =>
                        lp.LearningPathCategories != null && lp.LearningPathCategories.Any(lpc => !lpc.IsDeleted)
                    );
                }
            }

            // Newest-first ordering is applied before paging so that each page number maps to a
            // predictable slice of the results.
            var paginatedEntities = await query
            .OrderByDescending(q => q.CreatedAt)
            .ToPagedResultAsync(request.PageNumber, request.PageSize);
            // A page number past the last page also ends up here, not only an empty data set.
            if (paginatedEntities.Items.Count == 0)
            {
                return ApiResult<PagedResult<LearningPathListResponse>>.ResponseNotFound(
                    $"No learning paths found on the server!"
                );
            }
            // Map to response
            var mappedEntities = _mapper.Map<List<LearningPathListResponse>>(paginatedEntities.Items);
            mappedEntities.ForEach(entity =>
            {
            });
            // The entity page's total count and paging values are carried over unchanged, and only
            // the items are swapped for their mapped form.
            return ApiResult<PagedResult<LearningPathListResponse>>.ResponseSuccess(
                new PagedResult<LearningPathListResponse>(
                    mappedEntities,
                    paginatedEntities.TotalCount,
                    paginatedEntities.PageNumber,
                    paginatedEntities.PageSize
                )
            );
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, but the response carries only one message: the
            // inner exception's if there is one, otherwise the outer one.
            _logger.LogError(ex, "Error in AdminLearningPathService: {Message}", ex.Message);
            return ApiResult<PagedResult<LearningPathListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
