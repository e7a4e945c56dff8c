/*
 * Returns one page of learning paths for the current user's company. GetCurrentUserAsync resolves
 * the caller and yields the company id. The learning path service then does the search, active
 * filter and paging for that company. AutoMapper turns the returned entities into list responses,
 * and every outcome, including exceptions, comes back as an ApiResult.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Infrastructure.Contexts;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Result;
using System.Security.Claims;

namespace elralin.Application.Services.AdminServices;

/// <summary>
/// Service for admin users to manage learning paths within their company
/// </summary>
public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
{
    private readonly AppDbContext _context;
    private readonly IMapper _mapper;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Runs the company-scoped query and paging; this class only resolves the company and maps the
    /// items.
    /// </summary>
    private readonly ILearningPathService _learningPathService;

    public AdminLearningPathService(
        AppDbContext context,
        IMapper mapper,
        IHttpContextAccessor httpContextAccessor,
        ILearningPathService learningPathService)
    {
        _context = context;
        _mapper = mapper;
        _httpContextAccessor = httpContextAccessor;
        _learningPathService = learningPathService;
    }

    /// <summary>
    /// Get paginated list of learning paths for the admin's company
    /// </summary>
    public async Task<ApiResult<Shared.Responses.PagedResult<LearningPathListResponse>>> GetLearningPathsAsync(GetLearningPathsRequest request)
    {
        try
        {
            var user = await GetCurrentUserAsync();
            // A user with no company gets the same user-not-found failure as a missing user, since
            // the query below needs a company id.
            if (user == null || user.CompanyId == null)
            {
                return ApiResult<Shared.Responses.PagedResult<LearningPathListResponse>>.FailureResult(
                    MessageConstants.ErrorMessages.UserNotFound);
            }

            // Get paginated result from service
            var pagedResult = await _learningPathService.GetCompanyLearningPathsAsync(
                user.CompanyId.Value,
                request.Page,
                request.PageSize,
                request.SearchTerm,
                request.IsActive);

            // Map domain entities to response models
            var responseItems = _mapper.Map<List<LearningPathListResponse>>(pagedResult.Items);

            // Create paged result
            var result = new Shared.Responses.PagedResult<LearningPathListResponse>(
                responseItems,
                pagedResult.TotalCount,
                pagedResult.Page,
                pagedResult.PageSize);

            // Total count, page and page size come from the service's result, not the request, so
            // the caller sees whatever values the service actually applied.
            return ApiResult<Shared.Responses.PagedResult<LearningPathListResponse>>.SuccessResult(
                result,
                "Learning paths retrieved successfully");
        }
        catch (Exception ex)
        {
            // The lookup of the current user is also inside the try, so its exceptions end here
            // too, with their message appended to the general error text.
            return ApiResult<Shared.Responses.PagedResult<LearningPathListResponse>>.FailureResult(
                $"{MessageConstants.ErrorMessages.GeneralError}: {ex.Message}");
        }
    }
}
