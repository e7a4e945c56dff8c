/*
 * Imports users from an uploaded Excel file and lists the users under the caller's parent scope.
 * For an import, the spreadsheet rows become create requests, each request goes through
 * CreateUserAsync one at a time, and only the successful results are collected. For a listing, the
 * caller's identity comes from the current user provider and is checked against the Users table.
 * That identity is then resolved to a parent id, which filters the users; an optional name or role
 * search and paging follow. Entities are mapped to response types with AutoMapper, and every
 * failure is turned into an ApiResult rather than thrown.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ValueObjects;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using OtpNet;

namespace elralin.Application.Services.AdminServices.RoleAndPermission;
public partial class UserService : IUserService, IAppService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly IHashService _hashService;
    private readonly ITokenClaimsService _tokenClaimsService;
    /// <summary>
    /// Supplies the caller identity that GetAllUsersAsync checks against the Users table and then
    /// uses to find the parent scope.
    /// </summary>
    private readonly ICurrentUserProvider _currentUser;
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    private readonly IMediaAttachmentUploadService _media;
    private readonly IExcelImportService _excelImportService;
    private readonly IJWTService _tokenGenerator;
    private readonly IExtractParentService _extractParent;
    private readonly ILogger<UserService> _logger;
    private readonly ISecurityAuditLogService _securityAuditLogService;
    public UserService(
        IDateTimeService dateTimeService,
        IHashService hashService,
        ITokenClaimsService tokenClaimsService,
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IConfiguration configuration, 
        IFileStorageService fileStorage,
        IMapper mapper,
        IMediaAttachmentUploadService media,
        IExcelImportService excelImportService,
        IJWTService tokenGenerator,
        IExtractParentService extractParent,
        ILogger<UserService> logger,
        ISecurityAuditLogService securityAuditLogService)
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
        _excelImportService = excelImportService;
        _tokenGenerator = tokenGenerator;
        _extractParent = extractParent;
        _logger = logger;
        _securityAuditLogService = securityAuditLogService;
    }

    public async Task<ApiResult<List<UserDetailResponse>>> ImportUsersAsync(IFormFile request)
    {
        try
        {
            List<CreateUserRequest> userRequests = await _excelImportService.ReadUsersFromExcelAsync(request);

            // An empty or null parse result is reported as a server error, not as a success with
            // an empty list.
            if (userRequests == null || userRequests.Count == 0)
            {
                return ApiResult<List<UserDetailResponse>>.ResponseServerError("The file was read successfully, but no valid user records were found.");
            }

            List<UserDetailResponse> importedUsers = [];
            foreach (var userRequest in userRequests)
            {
                // This inner try stops one failing row from aborting the whole import; an
                // exception is logged with that row's email and the loop goes on.
                try
                {
                  ApiResult<UserDetailResponse> result = await CreateUserAsync(userRequest);
                    // Rows whose creation returns a failed result are dropped without logging, so
                    // only rows that throw leave a log entry.
                    if (result.IsSuccess && result.Value != null)
                    {
                        importedUsers.Add(result.Value);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error importing user {Email}: {Message}", userRequest.Email, ex.Message);
                }
            }

            // The message counts the parsed rows, not the imported ones: with 10 rows of which 3
            // fail, seven users are returned under "Successfully processed 10 users".
            return ApiResult<List<UserDetailResponse>>.ResponseSuccess(importedUsers, $"Successfully processed {userRequests.Count} users for import!");
        }
        catch (InvalidDataException ex)
        {
            _logger.LogWarning(ex, "File data error during user import: {Message}", ex.Message);
            return ApiResult<List<UserDetailResponse>>.ResponseServerError($"File Data Error: {ex.Message}");
        }
        catch (ArgumentException ex)
        {
            _logger.LogWarning(ex, "File structure error during user import: {Message}", ex.Message);
            return ApiResult<List<UserDetailResponse>>.ResponseServerError($"File Error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error during user import: {Message}", ex.Message);
            // The inner exception's message is preferred because it usually holds the underlying
            // cause, such as a database error.
            return ApiResult<List<UserDetailResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    public async Task<ApiResult<PagedResult<UserListItemResponse>>> GetAllUsersAsync(
        UserViewRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

           
            // Confirms that the id from the session still matches a stored user before any data is
            // read; otherwise the caller gets an unauthorized result.
            if (await _context.Users
               .Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() == null)
            {
                return ApiResult<PagedResult<UserListItemResponse>>.
                    ResponseUnauthorized("There is no active user session found. Please log in to continue.");
         
            }

            // Only users whose ParentId equals this value are listed, which keeps each caller
            // inside their own parent's scope.
            Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The includes load teams, roles, departments and locations so the mapper can fill the
            // list items; results are ordered newest first.
            var query = _context.Users
                .Include(query => query.TeamUsers)
                .ThenInclude(query => query.Team)
                .Include(query => query.UserRoles)
                .ThenInclude(query => query.Role)
                .Include(query => query.UserDepartments)
                .ThenInclude(query => query.Department)
                .Include(query => query.UserLocations)
                .ThenInclude(query => query.Location)
                .Where(query => query.ParentId == parentId)
                .OrderByDescending(query => query.CreatedAt)
                .AsQueryable();

            // The search needs both QueryType and SearchQuery to be non-blank, and an unrecognised
            // QueryType leaves the query unfiltered.
            if (!String.IsNullOrWhiteSpace(request.QueryType) && !String.IsNullOrWhiteSpace(request.SearchQuery))
            {
                if (request.QueryType == "name")
                {
                    // A name search matches substrings of FirstName only, not the last name.
                    query = query.Where(q => q.FirstName.Contains(request.SearchQuery));
                }
                if (request.QueryType == "role")
                {
                    // The filtered include narrows the loaded roles to the matching ones. A user
                    // with roles Admin and Viewer, searched with "Adm", comes back with only Admin
                    // loaded; the Where keeps only users with at least one match.
                    query = query
                        .Include(query => query.UserRoles.Where(query => query.Role.Name.Contains(request.SearchQuery)))
                        .ThenInclude(query => query.Role)
                        .Where(q => q.UserRoles.Any(ur => ur.Role.Name.Contains(request.SearchQuery)));
                }
            }

            // Paging is applied after all filters and the ordering have been added to the query.
            var users = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);

            // An empty page returns NotFound rather than an empty successful page.
            if (users.Items.Count == 0) return ApiResult<PagedResult<UserListItemResponse>>.ResponseNotFound("No users found on the server!");

            // Only the items are mapped; the total count, page number and page size are copied
            // from the entity page unchanged.
            var response = new PagedResult<UserListItemResponse>(
                _mapper.Map<List<UserListItemResponse>>(users.Items),
                users.TotalCount,
                users.PageNumber,
                users.PageSize
                );

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            // Any exception becomes a server error, using the inner exception's message when one
            // exists.
            return ApiResult<PagedResult<UserListItemResponse>>
                .ResponseServerError(
                ex.InnerException?.Message ?? ex.Message);
        }
    }
}
