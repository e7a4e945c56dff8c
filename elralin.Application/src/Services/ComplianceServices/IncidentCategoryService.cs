/*
 * Exposes create, read, update and delete operations for incident categories, scoping each one to
 * an owner id. That owner id comes from ExtractParentService for the signed-in user. Every public
 * method follows the same sequence. It first resolves the current user through GetActiveUserAsync
 * and then derives that owner id. It then reads or writes IncidentCategories in the shared
 * DatabaseContext and wraps the outcome in an ApiResult. Any exception is logged and returned as a
 * server error instead of being rethrown.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices
{
    /// <summary>
    /// Categories are stored with UserId set to the owner id, not the creator, so all users
    /// resolving to the same owner id share one set of categories.
    /// </summary>
    public class IncidentCategoryService : IIncidentCategoryService, IAppService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser;
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        private readonly ILogger<IncidentCategoryService> _logger;

        public IncidentCategoryService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media,
            ILogger<IncidentCategoryService> logger)
        {
            _dateTimeService = dateTimeService;
            _hashService = hashService;
            _tokenClaimsService = tokenClaimsService;
            _currentUser = currentUser;
            _context = context;
            _configuration = configuration;
            _fileStorage = fileStorage;
            _mapper = mapper;
            _media = media;
            _logger = logger;
        }

        /// <summary>
        /// Looks up the User row whose Id matches the current user's id. It returns null when no
        /// row matches, and each caller turns that into an Unauthorized result before touching
        /// categories.
        /// </summary>
        private async Task<User?> GetActiveUserAsync()
        {
            var userInfo = _currentUser.GetCurrentUser();
            return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
        }

        public async Task<ApiResult<ICollection<IncidentCategoryResponse>>> GetAllAsync()
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                // The owner id derived here is the value every query below compares UserId
                // against, so it must be computed before the category lookup.
                var parentExtract = new ExtractParentService(_context);
                var parentId = await parentExtract.GetParentIdAsync(user.Id);

                // Loads the CreatedBy navigation in the same query so the mapped response can
                // include creator data. Soft-deleted rows and rows owned by another owner id are
                // filtered out in the database.
                var categories = await _context.IncidentCategories
                    .Include(ic => ic.CreatedBy)
                    .Where(ic => !ic.IsDeleted && ic.UserId == parentId)
                    .ToListAsync();

                // An empty result is reported as NotFound rather than as a success with an empty
                // collection, so callers must treat NotFound as "none yet".
                if (!categories.Any())
                {
                    return ApiResult.ResponseNotFound("No incident categories found.");
                }

                return ApiResult.ResponseSuccess(_mapper.Map<ICollection<IncidentCategoryResponse>>(categories));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentCategoryService: {Message}", ex.Message);
                // The inner exception's message is preferred when present, which surfaces the
                // underlying database error that a DbUpdateException typically wraps.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult<IncidentCategoryResponse>> GetByIdAsync(Guid id)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                var parentExtract = new ExtractParentService(_context);
                var parentId = await parentExtract.GetParentIdAsync(user.Id);

                // Fetches by id first and checks ownership separately; the lookup itself is not
                // restricted to the caller's owner id.
                var category = await _context.IncidentCategories
                    .Include(ic => ic.CreatedBy)
                    .FirstOrDefaultAsync(ic => ic.Id == id && !ic.IsDeleted);

                if (category is null)
                {
                    return ApiResult.ResponseNotFound("Incident category not found.");
                }

                // A category belonging to a different owner id gets the same NotFound response as
                // a missing one. As a result, callers cannot tell whether an id exists under
                // another owner.
                if (category.UserId != parentId)
                {
                    return ApiResult.ResponseNotFound("Incident category not found.");
                }

                return ApiResult.ResponseSuccess(_mapper.Map<IncidentCategoryResponse>(category));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentCategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> CreateAsync(CreateIncidentCategoryRequest request)
        {
            try
            {
                // Validation runs before the user lookup, so an invalid request returns BadRequest
                // with its error list even when there is no active session.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                var parentExtract = new ExtractParentService(_context);
                var parentId = await parentExtract.GetParentIdAsync(user.Id);

                // CreatedById records the acting user while UserId records the owner id; reads and
                // ownership checks use only UserId.
                var category = new IncidentCategory
                {
                    Category = request.Category,
                    AssigneeType = request.AssigneeType,
                    CreatedById = user.Id,
                    UserId = parentId
                };

                _context.IncidentCategories.Add(category);

                // SaveChangesAsync returns the number of affected rows. Adding one category
                // normally yields 1, and 0 is reported as NotModified.
                var modified = await _context.SaveChangesAsync();
                if (modified == 0)
                {
                    return ApiResult.ResponseNotModified("Incident category not created.");
                }

                return ApiResult.ResponseSuccess("Incident category created successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentCategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> UpdateAsync(UpdateIncidentCategoryRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                var parentExtract = new ExtractParentService(_context);
                var parentId = await parentExtract.GetParentIdAsync(user.Id);

                // The entity is loaded without AsNoTracking, so the context tracks it. Assigning
                // its properties below is enough for SaveChangesAsync to write the changes.
                var category = await _context.IncidentCategories
                    .FirstOrDefaultAsync(ic => ic.Id == request.Id && !ic.IsDeleted);

                if (category is null)
                {
                    return ApiResult.ResponseNotFound("Incident category not found.");
                }

                // The ownership check happens before any field is assigned, so a category under
                // another owner id is never modified in the tracked context.
                if (category.UserId != parentId)
                {
                    return ApiResult.ResponseNotFound("Incident category not found.");
                }

                category.Category = request.Category;
                category.AssigneeType = request.AssigneeType;
                // UpdatedAt is stamped with the current UTC time on each successful update,
                // regardless of whether Category or AssigneeType changed.
                category.UpdatedAt = DateTime.UtcNow;

                var modified = await _context.SaveChangesAsync();
                if (modified == 0)
                {
                    return ApiResult.ResponseNotModified("No changes detected for incident category update.");
                }

                return ApiResult.ResponseSuccess("Incident category updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentCategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> DeleteAsync(Guid id)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                var parentExtract = new ExtractParentService(_context);
                var parentId = await parentExtract.GetParentIdAsync(user.Id);

                // Rows already flagged IsDeleted are excluded, so deleting the same id twice
                // returns NotFound on the second call.
                var category = await _context.IncidentCategories
                    .FirstOrDefaultAsync(ic => ic.Id == id && !ic.IsDeleted);

                if (category is null)
                {
                    return ApiResult.ResponseNotFound("Incident category not found.");
                }

                if (category.UserId != parentId)
                {
                    return ApiResult.ResponseNotFound("Incident category not found.");
                }

                // Remove marks the tracked entity for deletion in the change tracker. Nothing
                // reaches the database until SaveChangesAsync runs on the next line.
                _context.IncidentCategories.Remove(category);

                var modified = await _context.SaveChangesAsync();
                // A zero row count from SaveChangesAsync means nothing was persisted, and this is
                // reported as NotModified rather than as success.
                if (modified == 0)
                {
                    return ApiResult.ResponseNotModified("Unable to delete incident category.");
                }

                return ApiResult.ResponseSuccess("Incident category deleted successfully.");
            }
            catch (Exception ex)
            {
                // The log entry carries the full exception, while the response carries only a
                // message string.
                _logger.LogError(ex, "Error in IncidentCategoryService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
