/*
 * Lists, reads, creates, renames and soft-deletes categories for the signed-in user. Each public
 * method first loads the caller's user row and then resolves a parent id through the
 * parent-extraction service. Every query is limited to categories whose UserId equals that parent
 * id and that are not flagged deleted, so users who resolve to the same parent share one category
 * set. Reads convert the stored CreatedAt into the caller's timezone and use date and time formats
 * read from the JWT. Any exception is logged and returned as a server-error result carrying the
 * inner exception's message when there is one.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Responses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using elralin.Shared.Responses;
using System;
using System.Linq;
using System.Threading.Tasks;
using elralin.Infrastructure.Services;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Application.Requests;

namespace elralin.Application.Services
{
    /// <summary>
    /// Every public method returns an ApiResult rather than throwing; the try/catch in each method
    /// turns unexpected failures into ResponseServerError.
    /// </summary>
    public class CategoryService : ICategoryService, IAppService
    {
        private readonly ICurrentUserProvider _currentUser;
        private readonly DatabaseContext _context;
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the caller's timezone, date format and time format, read from the token and not
        /// from the database.
        /// </summary>
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Maps a user id to the owner id that categories are stored under; all queries and new
        /// rows use this id, not the user's own id.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<CategoryService> _logger;

        public CategoryService(ICurrentUserProvider currentUser,
            DatabaseContext context,
            IMapper mapper,
            IJWTService jwtToken,
            ITimezoneHelper timezoneHelper,
            IExtractParentService extractParent,
            ILogger<CategoryService> logger)
        {
            _currentUser = currentUser;
            _context = context;
            _mapper = mapper;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _extractParent = extractParent;
            _logger = logger;
        }

        /// <summary>
        /// Resolves the current user's id through the provider and looks that id up in the Users
        /// table. It returns null when no row matches, and each caller turns that into an
        /// Unauthorized result before doing any other work.
        /// </summary>
        private async Task<User?> GetActiveUserAsync()
        {
            var userInfo = _currentUser.GetCurrentUser();
            return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
        }

        /// <summary>
        /// Builds a filtered query, orders it newest first, pages it in the database and then
        /// formats each row's timestamps for the caller.
        /// </summary>
        public async Task<ApiResult<PagedResult<GetCategoryResponse>>> GetAllAsync(GetCategoriesRequest request)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult<PagedResult<GetCategoryResponse>>.ResponseUnauthorized("No active user session.");
                }

                // Categories are owned by the parent id rather than by the caller, so this value
                // is the scope for everything below.
                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var query = _context.Categories
                    .Include(c => c.CreatedBy)
                    .Where(c => !c.IsDeleted && c.UserId == parentId)
                    .AsQueryable();

                if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetCategoriesRequestQueryType.All)
                {
                    // CreatedAt matches a whole calendar day in the caller's timezone when the query
                    // parses as a date; otherwise it falls back to a substring match on the stored
                    // timestamp text. Any other query type leaves the query unfiltered.
                    var searchTimezone = _jwtToken.ExtractTimezone();
                    // These bounds are only read by the CreatedAt arm that is guarded by
                    // isDateSearch, so their defaults never reach the query.
                    DateTime dayStartUtc = default, dayEndUtc = default;
                    var isDateSearch = DateTime.TryParse(request.SearchQuery, out var searchDate);
                    if (isDateSearch)
                    {
                        // The offset is sampled at noon of the searched day so that it reflects
                        // that day's rules. Example: at UTC+2 the probe 12:00 UTC converts to
                        // 14:00 local, giving an offset of +2h. For 2024-03-10 the day then spans
                        // 2024-03-09 22:00 UTC up to, but not including, 2024-03-10 22:00 UTC. Any
                        // time part in the query is dropped by .Date.
                        var probe = DateTime.SpecifyKind(searchDate.Date.AddHours(12), DateTimeKind.Utc);
                        var offset = _timezoneHelper.ConvertToLocalTime(probe, searchTimezone) - probe;
                        dayStartUtc = DateTime.SpecifyKind(searchDate.Date - offset, DateTimeKind.Utc);
                        dayEndUtc = dayStartUtc.AddDays(1);
                    }
                    // The CreatedAt arm guarded by isDateSearch is listed before the unguarded
                    // CreatedAt arm, so a query that parses as a date uses the UTC range and the
                    // text match is used only when parsing fails.
                    query = request.QueryType switch
                    {
                        GetCategoriesRequestQueryType.CategoryName => query.Where(c => c.Name.Contains(request.SearchQuery)),
                        GetCategoriesRequestQueryType.CreatedBy => query.Where(c => c.CreatedBy != null &&
                            (c.CreatedBy.FirstName + " " + c.CreatedBy.LastName).Contains(request.SearchQuery)),
                        GetCategoriesRequestQueryType.CreatedAt when isDateSearch =>
                            query.Where(c => c.CreatedAt >= dayStartUtc && c.CreatedAt < dayEndUtc),
                        GetCategoriesRequestQueryType.CreatedAt => query.Where(c => c.CreatedAt.ToString().Contains(request.SearchQuery)),
                        _ => query
                    };
                }

                // Ordering is applied before paging so that page boundaries follow a fixed
                // newest-first order.
                var pagedCategories = await query
                    .OrderByDescending(c => c.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page is reported as NotFound rather than as a successful empty list.
                // This covers both a search with no matches and a scope with no categories.
                if (!pagedCategories.Items.Any())
                {
                    return ApiResult<PagedResult<GetCategoryResponse>>.ResponseNotFound("No categories found.");
                }

                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var categoryResponses = pagedCategories.Items
                    .Select(c =>
                    {
                        // Conversion runs in memory on the materialized page, so it is not part of
                        // the database query.
                        var localTime = _timezoneHelper.ConvertToLocalTime(c.CreatedAt, userTimezone);

                        // CreatedAt joins the two formats with a space, so a date format of
                        // "dd/MM/yyyy" and a time format of "HH:mm" give text like "10/03/2024
                        // 14:30". CreatedBy is null when no creator row was loaded.
                        return new GetCategoryResponse
                        {
                            Id = c.Id,
                            Title = c.Name,
                            CreatedAt = localTime.ToString($"{userDateFormat} {userTimeFormat}"),
                            CreatedAtDate = localTime.ToString(userDateFormat),
                            CreatedAtTime = localTime.ToString(userTimeFormat),
                            CreatedBy = c.CreatedBy != null ? $"{c.CreatedBy.FirstName} {c.CreatedBy.LastName}" : null
                        };
                    })
                    .ToList();

                // The formatted items are rewrapped with the total count and page values returned
                // by the paged query, so callers still get the unfiltered total for paging.
                return ApiResult<PagedResult<GetCategoryResponse>>.ResponseSuccess(
                    new PagedResult<GetCategoryResponse>(
                        categoryResponses,
                        pagedCategories.TotalCount,
                        pagedCategories.PageNumber,
                        pagedCategories.PageSize));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CategoryService: {Message}", ex.Message);
                // The inner exception's message is preferred because database errors often carry
                // their detail there.
                return ApiResult<PagedResult<GetCategoryResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Uses the same owner and deletion filter as the list, so a category that belongs to
        /// another parent or was soft-deleted returns NotFound rather than a separate error.
        /// </summary>
        public async Task<ApiResult<GetCategoryResponse>> GetByIdAsync(Guid id)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult<GetCategoryResponse>.ResponseUnauthorized("No active user session.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var category = await _context.Categories
                    .Include(c => c.CreatedBy)
                    .FirstOrDefaultAsync(c => c.Id == id && !c.IsDeleted && c.UserId == parentId);

                if (category is null)
                {
                    return ApiResult<GetCategoryResponse>.ResponseNotFound("Category not found.");
                }

                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var localTime = _timezoneHelper.ConvertToLocalTime(category.CreatedAt, userTimezone);

                var response = new GetCategoryResponse
                {
                    Id = category.Id,
                    Title = category.Name,
                    CreatedAt = localTime.ToString($"{userDateFormat} {userTimeFormat}"),
                    CreatedAtDate = localTime.ToString(userDateFormat),
                    CreatedAtTime = localTime.ToString(userTimeFormat),
                    CreatedBy = category.CreatedBy != null ? $"{category.CreatedBy.FirstName} {category.CreatedBy.LastName}" : null
                };

                return ApiResult<GetCategoryResponse>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CategoryService: {Message}", ex.Message);
                return ApiResult<GetCategoryResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Checks in this order: active user, then a non-blank title, then that no live category in
        /// the same parent has the same name. Only after these checks does it insert.
        /// </summary>
        public async Task<ApiResult> CreateAsync(CreateCategoryRequest request)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                if (string.IsNullOrWhiteSpace(request.Title))
                {
                    return ApiResult.ResponseBadRequest("Category title is required.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                // Only non-deleted categories count, so the name of a soft-deleted category can be
                // used again.
                var exists = await _context.Categories
                    .AnyAsync(c => !c.IsDeleted && c.Name == request.Title && c.UserId == parentId);

                if (exists)
                {
                    return ApiResult.ResponseBadRequest("A category with the same title already exists.");
                }

                // CreatedById records the acting user, while UserId stores the parent id that
                // scopes later reads; these two ids can differ.
                var category = new Category
                {
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Name = request.Title,
                    CreatedById = user.Id,
                    UserId = parentId
                };

                _context.Categories.Add(category);

                var changes = await _context.SaveChangesAsync();

                // When the save reports zero affected rows, the method returns NotModified instead
                // of success.
                if (changes == 0)
                {
                    return ApiResult.ResponseNotModified("Category not created.");
                }

                return ApiResult.ResponseSuccess("Category created successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Validates in order: active user, request and id, title, existence within the caller's
        /// parent, and then name clashes with other live categories.
        /// </summary>
        public async Task<ApiResult> UpdateAsync(UpdateCategoryRequest request)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                // A null request is caught here, after the user lookup and before any member of
                // the request is read.
                if (request == null || request.Id == Guid.Empty)
                {
                    return ApiResult.ResponseBadRequest("Category id is required.");
                }

                if (string.IsNullOrWhiteSpace(request.Title))
                {
                    return ApiResult.ResponseBadRequest("Category title is required.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var existing = await _context.Categories
                    .FirstOrDefaultAsync(c => c.Id == request.Id && !c.IsDeleted && c.UserId == parentId);

                if (existing is null)
                {
                    return ApiResult.ResponseNotFound("Category not found.");
                }

                // Excluding the category's own id lets a rename keep the same title without
                // counting as a duplicate.
                var duplicateExists = await _context.Categories
                    .AnyAsync(c => c.Id != request.Id && !c.IsDeleted && c.Name == request.Title && c.UserId == parentId);

                if (duplicateExists)
                {
                    return ApiResult.ResponseBadRequest("Another category with the same title already exists.");
                }

                // The entity was loaded with tracking, so changing its properties is enough for
                // SaveChangesAsync to write the update.
                existing.Name = request.Title;
                existing.UpdatedAt = DateTime.UtcNow;

                var changes = await _context.SaveChangesAsync();

                if (changes == 0)
                {
                    return ApiResult.ResponseNotModified("Unable to update category.");
                }

                return ApiResult.ResponseSuccess("Category updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Performs a soft delete, and only when no live training or learning-path link still
        /// references the category.
        /// </summary>
        public async Task<ApiResult> DeleteAsync(Guid id)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var existing = await _context.Categories
                    .FirstOrDefaultAsync(c => c.Id == id && !c.IsDeleted && c.UserId == parentId);

                if (existing is null)
                {
                    return ApiResult.ResponseNotFound("Category not found.");
                }

                // Check if category is being used in trainings or learning paths
                var isInUseByTrainings = await _context.TrainingCategories
                    .AnyAsync(tc => tc.CategoryId == id && !tc.IsDeleted);

                // Both link checks run before either result is examined. When both are true, the
                // trainings message is the one returned.
                var isInUseByLearningPaths = await _context.LearningPathCategories
                    .AnyAsync(lpc => lpc.CategoryId == id && !lpc.IsDeleted);

                if (isInUseByTrainings)
                {
                    return ApiResult.ResponseBadRequest("Cannot delete category that is assigned to trainings.");
                }

                if (isInUseByLearningPaths)
                {
                    return ApiResult.ResponseBadRequest("Cannot delete category that is assigned to learning paths.");
                }

                // The row is kept and flagged. Because every query here filters on IsDeleted, the
                // category disappears from reads and its name becomes free for new categories.
                existing.IsDeleted = true;
                existing.UpdatedAt = DateTime.UtcNow;

                var changes = await _context.SaveChangesAsync();

                if (changes == 0)
                {
                    return ApiResult.ResponseNotModified("Unable to delete category.");
                }

                return ApiResult.ResponseSuccess("Category deleted successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
