/*
 * Provides create, read, update, delete and filtered paging for policy-type records that belong to
 * a parent account rather than to the individual caller. Every public method first loads the
 * caller's User row through GetActiveUserAsync, then asks the extract-parent service for a parent
 * id, and every query and insert is keyed on UserId equal to that id. Users who resolve to the
 * same parent therefore share one set of policy types. Outcomes are wrapped in ApiResult, and any
 * exception is caught, logged and returned as a server error. Writes go through the shared
 * DatabaseContext, and the row count from SaveChangesAsync decides between success and
 * not-modified.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

public class PolicyTypeService : IPolicyTypeService, IAppService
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
    private readonly IExtractParentService _extractParent;
    private readonly ILogger<PolicyTypeService> _logger;

    public PolicyTypeService(
        IDateTimeService dateTimeService,
        IHashService hashService,
        ITokenClaimsService tokenClaimsService,
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IConfiguration configuration,
        IFileStorageService fileStorage,
        IMapper mapper,
        IMediaAttachmentUploadService media,
        IExtractParentService extractParent,
        ILogger<PolicyTypeService> logger)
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
        _extractParent = extractParent;
        _logger = logger;
    }

    /// <summary>
    /// Takes the id from the current-user provider and loads the matching User row; a null result
    /// means no row has that id, and every caller turns it into an Unauthorized response.
    /// </summary>
    private async Task<User?> GetActiveUserAsync()
    {
        var userInfo = _currentUser.GetCurrentUser();
        return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
    }

    public async Task<ApiResult<ICollection<PolicyTypeResponse>>> GetAllAsync()
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            // Policy types are stored under the parent id, not the caller's own id, so this lookup
            // decides which records the caller can see.
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var items = await _context.PolicyTypes
                .Include(pt => pt.CreatedBy)
                .Where(pt => pt.UserId == parentId)
                .ToListAsync();

            // An empty list is reported as NotFound rather than as a success with an empty
            // collection, so clients must treat that status as "none exist yet".
            if (!items.Any())
            {
                return ApiResult.ResponseNotFound("No policy types found.");
            }

            return ApiResult.ResponseSuccess(_mapper.Map<ICollection<PolicyTypeResponse>>(items));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyTypeService: {Message}", ex.Message);
            // The inner exception's message is preferred when present because wrapping exceptions,
            // such as EF Core's DbUpdateException, usually carry the database's own error there.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<PolicyTypeResponse>> GetByIdAsync(Guid id)

    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }


            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // Both the id and the parent must match, so an id that belongs to another parent's
            // record yields NotFound, exactly as if it did not exist.
            var item = await _context.PolicyTypes
                .Include(pt => pt.CreatedBy)
                .Where(pt => pt.Id == id && pt.UserId == parentId)
                .FirstOrDefaultAsync();
            if (item == null)
            {
                return ApiResult.ResponseNotFound("Policy type not found.");
            }

            return ApiResult.ResponseSuccess(_mapper.Map<PolicyTypeResponse>(item));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyTypeService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<PagedResult<PolicyTypeResponse>>> GetPolicyTypesByFilter(GetPolicyTypesRequest request)
    {
        try
        {
            var currentUser = await GetActiveUserAsync();
            if (currentUser == null)
                return ApiResult.ResponseUnauthorized("No active user session.");

            var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

            var query = _context.PolicyTypes
                .Include(pt => pt.CreatedBy)
                .Where(pt => pt.UserId == parentId)
                .AsQueryable();

            // QueryType picks an optional extra filter on top of the parent scope that is already
            // applied.
            switch (request.QueryType)
            {
                // This branch needs a non-null SearchQuery; it is trimmed and wrapped in %
                // wildcards, so " hip " becomes "%hip%" and matches any Type containing "hip".
                case GetPolicyTypesRequestQueryType.Type:
                    query = query.Where(pt =>
                        EF.Functions.Like(pt.Type, $"%{request.SearchQuery!.Trim()}%"));

                    break;
                // All, and any value not listed, adds no filter and returns every policy type
                // under the parent.
                case GetPolicyTypesRequestQueryType.All:
                default:
                    break;
            }
           

            // Ordering must come before paging so that page 1 holds the most recently created
            // types and consecutive pages follow one fixed order.
            var paginated = await query
                    .OrderByDescending(q => q.CreatedAt)
                 .ToPagedResultAsync(request.PageNumber, request.PageSize);
                     



            // An empty page returns NotFound rather than an empty PagedResult.
            if (!paginated.Items.Any())
            {
                return ApiResult.ResponseNotFound("No policy types found.");
            }

            // Only the entities are mapped; the total count and page metadata are copied unchanged
            // into a new PagedResult of response objects.
            var items = _mapper.Map<List<PolicyTypeResponse>>(paginated.Items);
            return ApiResult.ResponseSuccess(new PagedResult<PolicyTypeResponse>(
                items,
                paginated.TotalCount,
                paginated.PageNumber,
                paginated.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyTypeService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> CreateAsync(CreatePolicyTypeRequest request)
    {
        try
        {
            // Validation runs before the user lookup, so an invalid request gets BadRequest even
            // when there is no active session.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }
            var user = await GetActiveUserAsync();
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // CreatedById records the acting user while UserId holds the parent, so authorship
            // stays with the individual and ownership with the parent account.
            var policyType = new PolicyType
            {
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Type = request.Type,
                CreatedById = user.Id,
                UserId = parentId,
            };

            _context.PolicyTypes.Add(policyType);

            // A zero row count is reported as NotModified instead of success.
            var rows = await _context.SaveChangesAsync();
            if (rows == 0)
            {
                return ApiResult.ResponseNotModified("Policy type not created.");
            }

            return ApiResult.ResponseSuccess("Policy type created successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyTypeService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> UpdateAsync(UpdatePolicyTypeRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }
            var user = await GetActiveUserAsync();
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // The entity is loaded with tracking, which is what lets the property assignments
            // below be written back by SaveChangesAsync without an explicit Update call.
            var policyType = await _context.PolicyTypes
                .FirstOrDefaultAsync(pt => pt.Id == request.Id && pt.UserId == parentId);
            if (policyType == null)
            {
                return ApiResult.ResponseNotFound("Policy type not found.");
            }

            policyType.Type = request.Type;
            // UpdatedAt is always changed, so saving with the same Type still writes one row and
            // returns success.
            policyType.UpdatedAt = DateTime.UtcNow;

            var rows = await _context.SaveChangesAsync();
            if (rows == 0)
            {
                return ApiResult.ResponseNotModified("No changes detected for policy type update.");
            }

            return ApiResult.ResponseSuccess("Policy type updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyTypeService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Follows the same scoping as the update: a record is deleted only when both its id and its
    /// parent match.
    /// </summary>
    public async Task<ApiResult> DeleteAsync(Guid id)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var policyType = await _context.PolicyTypes
                .FirstOrDefaultAsync(pt => pt.Id == id && pt.UserId == parentId);
            if (policyType == null)
            {
                return ApiResult.ResponseNotFound("Policy type not found.");
            }

            // Remove only marks the tracked entity as deleted; the actual DELETE is issued by the
            // SaveChangesAsync call that follows.
            _context.PolicyTypes.Remove(policyType);

            var rows = await _context.SaveChangesAsync();
            if (rows == 0)
            {
                return ApiResult.ResponseNotModified("Unable to delete policy type.");
            }

            return ApiResult.ResponseSuccess("Policy type deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyTypeService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }


}
