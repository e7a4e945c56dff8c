/*
 * Creates, renames and deletes service-provider categories, and lists service-provider templates,
 * for the signed-in user. Each method follows the same path: it reads the caller from the
 * current-user accessor, confirms that user row exists, and resolves a parent id through
 * `_extractParent`. Records are owned by that parent id rather than by the caller, so users who
 * share a parent see and change the same records. Every failure is logged and returned as a
 * server-error result instead of being thrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Requests;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Result;
using elralin.Shared.Abstractions;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Application.Responses;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    public async Task<ApiResult> CreateCategoryAsync(CreateCategoryRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (currentUser == null)
            {
                // A missing user row stops the request before any category is read or written.
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            // Categories are stored under the parent id, so users who share that parent share the
            // same set of categories.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var category = new ServiceProviderCategory
            {
                Title = request.Title,
                UserId = parentId,
                CreatedById = userInfo.Id,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            await _context.ServiceProviderCategories.AddAsync(category);
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("Category created successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            // The inner exception's message is returned when there is one, such as a database
            // error wrapped by `SaveChangesAsync`; otherwise the outer message is returned.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> UpdateCategoryAsync(UpdateCategoryRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (currentUser == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Filtering on both id and parent id means an id that belongs to another parent's
            // category returns not found, and that category is left untouched.
            var category = await _context.ServiceProviderCategories.FirstOrDefaultAsync(c => c.Id == request.Id && c.UserId == parentId);
            if (category == null)
            {
                return ApiResult.ResponseNotFound("No such category found against the provided id.");
            }
            category.Title = request.Title;
            category.UpdatedAt = DateTime.UtcNow;
            // The entity is already tracked from the query above; `Update` marks the whole entity
            // as modified, so every column is written on save.
            _context.ServiceProviderCategories.Update(category);
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("Category updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> DeleteCategoryAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (currentUser == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // The same ownership filter as in the update method limits deletion to categories
            // under the caller's parent.
            var category = await _context.ServiceProviderCategories.FirstOrDefaultAsync(c => c.Id == id && c.UserId == parentId);
            if (category == null)
            {
                return ApiResult.ResponseNotFound("No such category found on the server.");
            }
            _context.ServiceProviderCategories.Remove(category);
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("Category deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<List<GetTemplateResponse>>> GetAllTemplatesAsync()
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (currentUser == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // The timezone and the date and time format strings come from the caller's token, so
            // output differs per user even for the same stored rows.
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();

            // Both navigations are loaded in this query because the projection below reads the
            // category title and the creator's names from them.
            var templates = await _context.ServiceProviderTemplates
                .Include(t => t.ServiceProviderCategory)
                .Include(t => t.CreatedBy)
                .Where(t => t.UserId == parentId)
                .ToListAsync();
            
            // The query is materialized first, so this projection and the timezone conversion run
            // in memory, once per template.
            var templatesList = templates.Select(t => {
                var createdAtLocal = _timezoneHelper.ConvertToLocalTime(t.CreatedAt, userTimezone);
                return new GetTemplateResponse
                {
                    Id = t.Id,
                    Title = t.Title,
                    CategoryName = t.ServiceProviderCategory.Title,
                    CreatedAt = createdAtLocal.ToString($"{userDateFormat} {userTimeFormat}"),
                    CreatedAtDate = createdAtLocal.ToString(userDateFormat),
                    CreatedAtTime = createdAtLocal.ToString(userTimeFormat),
                    CreatedByName = $"{t.CreatedBy.FirstName} {t.CreatedBy.LastName}".Trim()
                };
            }).ToList();

            // An empty list is reported as not found rather than as a success with no items.
            if (!templatesList.Any())
            {
                return ApiResult.ResponseNotFound("No such templates found!");
            }
            return ApiResult<List<GetTemplateResponse>>.ResponseSuccess(templatesList);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
