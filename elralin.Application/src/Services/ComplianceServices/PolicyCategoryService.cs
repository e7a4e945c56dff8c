/*
 * Provides create, read, filter, update and delete operations for policy categories over the EF
 * Core database context, returning every outcome wrapped in an ApiResult. Every public method
 * first resolves the caller through GetActiveUserAsync and answers Unauthorized when no matching
 * user row exists. Reads include the CreatedBy navigation and map entities to
 * PolicyCategoryResponse through AutoMapper. Writes go through SaveChangesAsync, and a count of
 * zero affected rows becomes NotModified. Exceptions are logged and turned into a generic server
 * error, so callers never receive an exception from these methods.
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
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

public class PolicyCategoryService : IPolicyCategoryService, IAppService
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
    private readonly ILogger<PolicyCategoryService> _logger;
    
    public PolicyCategoryService(
        IDateTimeService dateTimeService,
        IHashService hashService,
        ITokenClaimsService tokenClaimsService,
        
		ICurrentUserProvider currentUser,
		DatabaseContext context,
		IConfiguration configuration,
		IFileStorageService fileStorage,
		IMapper mapper,
		IMediaAttachmentUploadService media,
		ILogger<PolicyCategoryService> logger
	)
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
	/// Takes the id from the current-user provider and confirms that a matching row exists in
	/// Users. It returns null when no row matches, which the callers treat as having no session.
	/// </summary>
	private async Task<User?> GetActiveUserAsync()
	{
		var userInfo = _currentUser.GetCurrentUser();
		var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
		return user;
	}
	
    public async Task<ApiResult<ICollection<PolicyCategoryResponse>>> GetAllAsync()
    {
		try
		{
			var user = await GetActiveUserAsync();
			if (user == null)
				return ApiResult.ResponseUnauthorized("No active user session.");
			
			var policyCategories = await _context.PolicyCategories
				.Include(pc => pc.CreatedBy)
				.ToListAsync();

			// An empty table is reported as NotFound, not as a successful empty collection.
			if (!policyCategories.Any())
				return ApiResult.ResponseNotFound("No policy categories found.");

			return ApiResult.ResponseSuccess(_mapper.Map<ICollection<PolicyCategoryResponse>>(policyCategories));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error in PolicyCategoryService: {Message}", ex.Message);
			// The details stay in the log above; the caller receives a generic message.
			return ApiResult.ResponseServerError("An unexpected error occurred while processing the request.");
		}
    }

    public async Task<ApiResult<PolicyCategoryResponse>> GetByIdAsync(Guid id)
    {
		try
		{
			var user = await GetActiveUserAsync();
			if (user == null)
				return ApiResult.ResponseUnauthorized("No active user session.");
			
			// CreatedBy is loaded eagerly so the mapper can fill in creator details. Without the
			// Include the navigation would not be loaded by this query.
			var policyCategory = await _context.PolicyCategories
				.Include(pc => pc.CreatedBy)
				.FirstOrDefaultAsync(pc => pc.Id == id);
			if (policyCategory == null)
				return ApiResult.ResponseNotFound("Policy category not found.");
			
			return ApiResult.ResponseSuccess(_mapper.Map<PolicyCategoryResponse>(policyCategory));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error in PolicyCategoryService: {Message}", ex.Message);
			return ApiResult.ResponseServerError("An unexpected error occurred while processing the request.");
		}
    }

	public async Task<ApiResult<PagedResult<PolicyCategoryResponse>>> GetPolicyCategoriesByFilter(GetPolicyCategoriesRequest request)
	{
		try
		{
			var user = await GetActiveUserAsync();
			if (user == null)
				return ApiResult.ResponseUnauthorized("No active user session.");

			var query = _context.PolicyCategories
				.Include(pc => pc.CreatedBy)
				.AsQueryable();

			// The All type skips filtering entirely. Any query type other than Category falls
			// through to the default arm and also leaves the query unfiltered.
			if (request.QueryType != GetPolicyCategoriesRequestQueryType.All)
			{
				// Category builds a contains match: a search query of " Access " is trimmed and
				// becomes the pattern "%Access%". That pattern matches a category such as "Data
				// Access Rules".
				query = request.QueryType switch
				{
					GetPolicyCategoriesRequestQueryType.Category => query.Where(pc => EF.Functions.Like(pc.Category, string.Format("%{0}%", request.SearchQuery.Trim()))),
					_ => query
				};
			}

			// Ordering is applied before paging, so the newest categories by CreatedAt appear on
			// the first page.
			var policyCategories = await query.OrderByDescending(q => q.CreatedAt).ToPagedResultAsync(request.PageNumber, request.PageSize);

			// A page with no items returns NotFound. This covers an empty filter result as well as
			// a page number past the last page.
			if (!policyCategories.Items.Any())
				return ApiResult.ResponseNotFound("No policy categories found.");

			// Builds a new page of mapped responses. The total count, page number and page size
			// are copied from the entity page, so paging metadata matches the query.
			return ApiResult.ResponseSuccess(
					new PagedResult<PolicyCategoryResponse>(
						items: _mapper.Map<List<PolicyCategoryResponse>>(policyCategories.Items),
						totalCount: policyCategories.TotalCount,
						pageNumber: policyCategories.PageNumber,
						pageSize: policyCategories.PageSize
					)
			);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error in PolicyCategoryService: {Message}", ex.Message);
			return ApiResult.ResponseServerError("An unexpected error occurred while processing the request.");
		}
	}

    public async Task<ApiResult> CreateAsync(CreatePolicyCategoryRequest request)
    {
		try
		{
			// Validation runs before the user lookup. An invalid request therefore returns
			// BadRequest with its errors even when there is no active session.
			await request.ValidateAsync();
			if (!request.IsValid)
				return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

			var user = await GetActiveUserAsync();

			if (user == null)
				return ApiResult.ResponseUnauthorized("No active user session.");
			
			// CreatedAt and UpdatedAt come from two separate DateTime.UtcNow reads, so they can
			// differ by a few ticks. The creator is the user resolved above, not a value taken
			// from the request.
			var policyCategory = new PolicyCategory
			{
				CreatedAt = DateTime.UtcNow,
				UpdatedAt = DateTime.UtcNow,
				Category = request.Category,
				CreatedById = user.Id
			};
			
			_context.PolicyCategories.Add(policyCategory);
			var result = await _context.SaveChangesAsync();
			
			// A save that affects no rows is reported as NotModified instead of as an error.
			if (result <= 0)
				return ApiResult.ResponseNotModified("Policy category not created.");
			
			return ApiResult.ResponseSuccess("Policy category created successfully.");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error in PolicyCategoryService: {Message}", ex.Message);
			return ApiResult.ResponseServerError("An unexpected error occurred while processing the request.");
		}
    }

    public async Task<ApiResult> UpdateAsync(UpdatePolicyCategoryRequest request)
    {
		try
		{
			await request.ValidateAsync();
			if (!request.IsValid)
				return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

			var user = await GetActiveUserAsync();
			if (user == null)
				return ApiResult.ResponseUnauthorized("No active user session.");
			
			// The entity is fetched without Include because only its own columns change. It is
			// tracked by the context, so the assignments below are written by SaveChangesAsync.
			var policyCategory = await _context.PolicyCategories
				.FirstOrDefaultAsync(pc => pc.Id == request.Id);
			if (policyCategory == null)
				return ApiResult.ResponseNotFound("Policy category not found.");
			
			policyCategory.Category = request.Category;
			policyCategory.UpdatedAt = DateTime.UtcNow;
			
			var result = await _context.SaveChangesAsync();
			if (result <= 0)
				return ApiResult.ResponseNotModified("No changes detected for policy category update.");
			
			return ApiResult.ResponseSuccess("Policy category updated successfully.");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error in PolicyCategoryService: {Message}", ex.Message);
			return ApiResult.ResponseServerError("An unexpected error occurred while processing the request.");
		}
    }

    public async Task<ApiResult> DeleteAsync(Guid id)
    {
		try
		{
			var user = await GetActiveUserAsync();
			if (user == null)
				return ApiResult.ResponseUnauthorized("No active user session.");
			
			var policyCategory = await _context.PolicyCategories
				.FirstOrDefaultAsync(pc => pc.Id == id);
			if (policyCategory == null)
				return ApiResult.ResponseNotFound("Policy category not found.");
			
			// Remove only marks the tracked entity as deleted. The DELETE is issued by
			// SaveChangesAsync, and a database failure there is caught below and returned as a
			// server error.
			_context.PolicyCategories.Remove(policyCategory);
			var result = await _context.SaveChangesAsync();
			
			if (result <= 0)
				return ApiResult.ResponseNotModified("Unable to delete policy category.");
			
			return ApiResult.ResponseSuccess("Policy category deleted successfully.");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error in PolicyCategoryService: {Message}", ex.Message);
			return ApiResult.ResponseServerError("An unexpected error occurred while processing the request.");
		}
    }
}
