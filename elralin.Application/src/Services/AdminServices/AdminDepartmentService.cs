/*
 * Handles an admin's departments: it creates them, fetches one, lists them with search and paging,
 * replaces their team and location links, and soft-deletes or recovers them. Every public method
 * first reads the caller from the current-user provider and confirms that user row still exists.
 * It then resolves a parent id, and each department, team and location query is limited to rows
 * whose UserId equals that id. All methods share one EF Core context, so entities loaded in a call
 * are tracked until its saves. Any exception is logged and returned as a server error, with the
 * inner exception's message preferred.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AdminRequests.DepartmentRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Shared.Responses;
using elralin.Shared.Extensions;

namespace elralin.Application.Services.AdminServices;

public class AdminDepartmentService : IAdminDepartmentService, IAppService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly IHashService _hashService;
    private readonly ITokenClaimsService _tokenClaimsService;
    /// <summary>
    /// Source of the caller's id, which feeds both the existence check and the parent-id lookup in
    /// every method.
    /// </summary>
    private readonly ICurrentUserProvider _currentUser;
    /// <summary>
    /// Shared EF Core context; entities loaded in a method stay tracked, so setting a property and
    /// then calling SaveChangesAsync is enough to persist it.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    private readonly IMediaAttachmentUploadService _media;
    private readonly IJWTService _jwtToken;
    /// <summary>
    /// Converts UTC instants to the caller's zone, both for rendering list dates and for building
    /// the UTC window of a date search.
    /// </summary>
    private readonly ITimezoneHelper _timezoneHelper;
    /// <summary>
    /// Maps the caller's id to the owning id that departments, teams and locations store in UserId,
    /// so users under the same parent see the same departments.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    private readonly ILogger<AdminDepartmentService> _logger;

    public AdminDepartmentService(IDateTimeService dateTimeService, IHashService hashService, ITokenClaimsService tokenClaimsService, ICurrentUserProvider currentUser, DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper, IMediaAttachmentUploadService media, IJWTService jwtToken, ITimezoneHelper timezoneHelper, IExtractParentService extractParent, ILogger<AdminDepartmentService> logger)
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
        _jwtToken = jwtToken;
        _timezoneHelper = timezoneHelper;
        _extractParent = extractParent;
        _logger = logger;
    }

    /// <summary>
    /// Creates a new department.
    /// </summary>
    /// <param name="request">The request containing the details of the department.</param>
    /// <returns>An <see cref="ApiResult{DepartmentDetailResponse}"/> indicating the result of the operation.</returns>
    public async Task<ApiResult<DepartmentDetailResponse>> CreateDepartmentAsync(CreateDepartmentRequest request)
    {
        try
        {
            // Runs the request's own validation, which fills IsValid and ValidationResult; these
            // must not be read before this await.
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                return ApiResult<DepartmentDetailResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();

            // A valid session whose user row has been removed still yields an id, so the database
            // is checked and such callers get Unauthorized.
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists == null)
                return ApiResult<DepartmentDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Only requested teams owned by the same parent are kept; unknown ids or teams of
            // another owner are dropped silently rather than rejected, and an empty TeamIds gives
            // a department with no teams.
            var teams = await _context.Teams.Where(t => request.TeamIds.Contains(t.Id) && t.UserId == parentId).ToListAsync();


            // The department is owned by the parent id, while CreatedById records the actual
            // caller, who may be a different user.
            Department newDepartment = new()
            {
                Name = request.Name,
                UserId = parentId,
                CreatedById = userInfo.Id
            };

            //create the new department team join on the department with each of the teams
            foreach (var team in teams)
            {
                // Links are added through the navigation collection, so EF Core ties them to the
                // department when it is saved; if the collection is null, no links are added and
                // no error is raised.
                newDepartment.DepartmentTeams?.Add(new DepartmentTeam()
                {
                    DepartmentId = newDepartment.Id,
                    TeamId = team.Id,
                });
            }

            _context.Departments.Add(newDepartment);
            // One save inserts the department and its team links together; locations are not
            // linked at creation.
            await _context.SaveChangesAsync();
            // Success carries only a message, not the created department's details.
            return ApiResult<DepartmentDetailResponse>.ResponseSuccess($"You have successfully created a new department '{newDepartment.Name}'!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminDepartmentService: {Message}", ex.Message);
            // Database failures usually wrap the useful text in an inner exception, so that
            // message is returned when present.
            return ApiResult<DepartmentDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Retrieves a department by its ID.
    /// </summary>
    /// <param name="id">The ID of the department to retrieve.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the API response with the department details.</returns>
    public async Task<ApiResult<DepartmentDetailResponse>> GetDepartmentByIdAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists == null)
                return ApiResult<DepartmentDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Matching on both id and parent id means a department of another owner looks the same
            // as a missing one. IsDeleted is not checked in this query.
            var department = await _context.Departments.Where(query => query.Id == id && query.UserId == parentId).FirstOrDefaultAsync();
            if (department == null)
            {
                // A missing department is reported as success with a message and no data, not as
                // NotFound.
                return ApiResult<DepartmentDetailResponse>.ResponseSuccess($"No department found!");
            }

            // The query asks for no related data, so the mapped response only has what the
            // department row itself holds.
            return ApiResult<DepartmentDetailResponse>.ResponseSuccess(_mapper.Map<DepartmentDetailResponse>(department));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminDepartmentService: {Message}", ex.Message);
            return ApiResult<DepartmentDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Retrieves a list of departments based on the specified request.
    /// </summary>
    /// <param name="request">The request object containing the necessary parameters for retrieving the department list.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task<ApiResult<PagedResult<DepartmentListItemResponse>>> ListDepartmentsAsync(DepartmentListRequest request)
    {
        try
        {
            // Extract user's timezone and format preferences from JWT token
            var userTimezone = _jwtToken.ExtractTimezone();
            // Date and time format strings from the token; when either is null, the formatting
            // below uses "MM/dd/yyyy" and "hh:mm tt".
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();

            var userInfo = _currentUser.GetCurrentUser();
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists == null)
                return ApiResult<PagedResult<DepartmentListItemResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);


            // Loads teams, locations and creator for the listing. AsQueryable types the query as
            // IQueryable so the filter switch below can reassign it.
            var query = _context.Departments.Where(query => query.UserId == parentId).Include(q => q.DepartmentTeams).ThenInclude(q => q.Team).Include(q => q.DepartmentLocations).ThenInclude(q => q.Location).Include(q => q.CreatedBy).AsQueryable();

            // A filter applies only when both the text and a non-default query type are given;
            // otherwise every department of the parent is listed.
            if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != default)
            {
                DateTime dateSearchTerm = default(DateTime), dayStartUtc = default(DateTime);
                if (request.QueryType == GetDepartmentListRequestQueryType.CreatedAt)
                {
                    // The text is parsed as a date and reduced to its date part; if parsing fails,
                    // it stays default and the CreatedAt filter falls back to a text match.
                    dateSearchTerm = DateTime.TryParse(request.SearchQuery, out var parsedDate) ? parsedDate.Date : default(DateTime);
                    if (dateSearchTerm != default(DateTime))
                    {
                        // The listing shows CreatedAt in the user's timezone, so the date names that local day.
                        var probe = DateTime.SpecifyKind(dateSearchTerm.AddHours(12), DateTimeKind.Utc);
                        // The zone offset is measured at midday of the searched day. In a zone at
                        // UTC-8, noon UTC becomes 04:00 local, so the offset is -8h.
                        var offset = _timezoneHelper.ConvertToLocalTime(probe, userTimezone ?? "America/Los_Angeles") - probe;
                        // Subtracting the offset moves local midnight to UTC. With -8h, local
                        // midnight is 08:00 UTC, so the window runs from 08:00 UTC that day to
                        // 08:00 UTC the next.
                        dayStartUtc = DateTime.SpecifyKind(dateSearchTerm - offset, DateTimeKind.Utc);
                    }
                }

                // Department and Teams match by substring of a name, and Teams matches when any
                // linked team does. CreatedBy matches against "FirstName LastName" joined with one
                // space. CreatedAt uses the UTC day window when a date was parsed, and otherwise a
                // substring of the stored value's text.
                query = request.QueryType switch
                {
                    GetDepartmentListRequestQueryType.Department => query.Where(d => d.Name.Contains(request.SearchQuery)),
                    GetDepartmentListRequestQueryType.Teams => query.Where(d => d.DepartmentTeams != null && d.DepartmentTeams.Any(dt => dt.Team != null && dt.Team.Name.Contains(request.SearchQuery))),
                    GetDepartmentListRequestQueryType.CreatedBy => query.Where(d => d.CreatedBy != null && ((d.CreatedBy.FirstName + " " + d.CreatedBy.LastName).Contains(request.SearchQuery))),
                    GetDepartmentListRequestQueryType.CreatedAt => dateSearchTerm != default(DateTime).Date ? query.Where(d => d.CreatedAt >= dayStartUtc && d.CreatedAt < dayStartUtc.AddDays(1)) : query.Where(d => d.CreatedAt.ToString().Contains(request.SearchQuery)),
                    _ => query
                };
            }

            // Sorted newest first before paging, so page numbers stay stable as long as no
            // departments are added.
            var dataList = await query.OrderByDescending(q => q.CreatedAt).ToPagedResultAsync(request.PageNumber, request.PageSize);

            // An empty page, including a page number past the end, returns a message with no paged
            // data rather than an empty PagedResult.
            if (dataList.Items.Count == 0)
                return ApiResult<PagedResult<DepartmentListItemResponse>>.ResponseSuccess($"No departments found!");

            // The mapped list keeps the source order, so index i in the loop pairs each response
            // with the entity it came from.
            var mappedResponse = _mapper.Map<List<DepartmentListItemResponse>>(dataList.Items);
            
            // Apply timezone conversion to CreatedAt and UpdatedAt fields
            for (int i = 0; i < mappedResponse.Count; i++)
            {
                var response = mappedResponse[i];
                var department = dataList.Items[i];
                
                // Convert CreatedAt from UTC to user's timezone
                if (department.CreatedAt != default(DateTime) && department.CreatedAt != DateTime.MaxValue)
                {
                    try
                    {
                        // Values read back with Unspecified kind are relabelled as UTC without
                        // shifting, on the basis that CreatedAt is stored in UTC.
                        var utcCreatedAt = department.CreatedAt.Kind == DateTimeKind.Utc 
                            ? department.CreatedAt 
                            : DateTime.SpecifyKind(department.CreatedAt, DateTimeKind.Utc);
                        var userTime = _timezoneHelper.ConvertToLocalTime(utcCreatedAt, userTimezone ?? "America/Los_Angeles");
                        // The combined string joins the two formats with a space; with the
                        // defaults, 14:30 local on any day renders as its date followed by "02:30
                        // PM".
                        response.CreatedAt = userTime.ToString($"{userDateFormat ?? "MM/dd/yyyy"} {userTimeFormat ?? "hh:mm tt"}");
                        response.CreatedAtDate = userTime.ToString(userDateFormat ?? "MM/dd/yyyy");
                        response.CreatedAtTime = userTime.ToString(userTimeFormat ?? "hh:mm tt");
                    }
                    catch
                    {
                        // If conversion or formatting throws, for example on an unknown zone id or
                        // a bad format string, the raw stored value is written in a fixed pattern.
                        // CreatedAtDate and CreatedAtTime keep their mapped values.
                        response.CreatedAt = department.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                
                // Convert UpdatedAt from UTC to user's timezone
                if (department.UpdatedAt.HasValue && department.UpdatedAt.Value != default(DateTime) && department.UpdatedAt.Value != DateTime.MaxValue)
                {
                    try
                    {
                        var utcUpdatedAt = department.UpdatedAt.Value.Kind == DateTimeKind.Utc 
                            ? department.UpdatedAt.Value 
                            : DateTime.SpecifyKind(department.UpdatedAt.Value, DateTimeKind.Utc);
                        var userTime = _timezoneHelper.ConvertToLocalTime(utcUpdatedAt, userTimezone ?? "America/Los_Angeles");
                        response.UpdatedAt = userTime.ToString($"{userDateFormat ?? "MM/dd/yyyy"} {userTimeFormat ?? "hh:mm tt"}");
                        response.UpdatedAtDate = userTime.ToString(userDateFormat ?? "MM/dd/yyyy");
                        response.UpdatedAtTime = userTime.ToString(userTimeFormat ?? "hh:mm tt");
                    }
                    catch
                    {
                        response.UpdatedAt = department.UpdatedAt.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
            }
            
            // The page is rebuilt around the converted items while keeping the original total
            // count and paging values.
            var finalResponse = new PagedResult<DepartmentListItemResponse>(mappedResponse, dataList.TotalCount, dataList.PageNumber, dataList.PageSize);

            return ApiResult<PagedResult<DepartmentListItemResponse>>.ResponseSuccess(finalResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminDepartmentService: {Message}", ex.Message);
            return ApiResult<PagedResult<DepartmentListItemResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Updates the department asynchronously.
    /// </summary>
    /// <param name="request">The request containing the department details.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the API response with the updated department details.</returns>
    public async Task<ApiResult<DepartmentDetailResponse>> UpdateDepartmentAsync(UpdateDepartmentRequest request)
    {
        try
        {
            await request.ValidateAsync();

            if (!request.IsValid)
                return ApiResult<DepartmentDetailResponse>.ResponseBadRequest(
                    new ErrorList(request.ValidationResult.Errors));

            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists == null)
                return ApiResult<DepartmentDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Both link collections are loaded so they can be removed below; without the Includes
            // they would be empty and the old links would remain.
            var department = await _context.Departments.Include(department => department.DepartmentLocations).Include(department => department.DepartmentTeams).Where(query => query.Id == request.Id && query.UserId == parentId).FirstOrDefaultAsync();

            if (department == null)
            {
                // Unlike the get, delete and recover paths, a missing department here returns
                // NotFound.
                return ApiResult<DepartmentDetailResponse>.ResponseNotFound($"No department found against the department id '{request.Id}'");
            }

            // get the associated teams and locations for the department
            var teams = await _context.Teams.Where(t => request.TeamIds.Contains(t.Id) && t.UserId == parentId).ToListAsync();
            // As with teams, unknown ids or locations of another owner are silently ignored.
            var locations = await _context.Locations.Where(l => request.LocationIds.Contains(l.Id) && l.UserId == parentId).ToListAsync();
            // The update replaces the whole set of links: every existing team and location link is
            // removed, whatever the request contains.
            if(department.DepartmentLocations?.Count > 0)
            {
                _context.DepartmentLocations.RemoveRange(department.DepartmentLocations); // remove existing department locations
            }
            if (department.DepartmentTeams?.Count > 0)
            {
                _context.DepartmentTeams.RemoveRange(department.DepartmentTeams); // remove existing department teams
            }
            // The removals are committed in their own save before the new links are added. If the
            // later save throws, the old links are already gone.
            await _context.SaveChangesAsync();

            // Create new department-team relationships
            foreach (var team in teams)
            {
                var departmentTeam = new DepartmentTeam
                {
                    DepartmentId = department.Id,
                    TeamId = team.Id,
                };

                _context.DepartmentTeams.Add(departmentTeam);
            }

            // Create new department-location relationships
            foreach (var location in locations)
            {
                var departmentLocation = new DepartmentLocation
                {
                    DepartmentId = department.Id,
                    LocationId = location.Id
                };
                _context.DepartmentLocations.Add(departmentLocation);
            }

            // The name is always overwritten, so the request must carry the full desired name even
            // when only links change.
            department.Name = request.Name;

            // Update marks the department and its reachable graph as modified, so all its columns
            // are written in the next save, not only Name.
            _context.Departments.Update(department);

            // Inserts the new links and writes the name change together.
            await _context.SaveChangesAsync();

            return ApiResult<DepartmentDetailResponse>.ResponseSuccess($"You have successfully updated the department '{department.Name}'!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminDepartmentService: {Message}", ex.Message);
            return ApiResult<DepartmentDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Deletes a department asynchronously.
    /// </summary>
    /// <param name="id">The ID of the department to delete.</param>
    /// <returns>The result of the deletion operation.</returns>
    public async Task<ApiResult> DeleteDepartmentAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists == null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // The lookup does not filter on IsDeleted, so an already deleted department is still
            // found and reaches the conflict check below.
            var department = await _context.Departments.Where(query => query.Id == id && query.UserId == parentId).FirstOrDefaultAsync();

            if (department == null)
            {
                // As in the single get, a missing department gives a success message, so callers
                // cannot tell it from a real delete by status alone.
                return ApiResult.ResponseSuccess($"No department found!");
            }

            if (department.IsDeleted)
            {
                return ApiResult.ResponseConflict("The department has already been deleted.");
            }

            // Deletion is soft: the row and its links stay, and only the flag changes, which
            // RecoverDepartmentAsync can reverse.
            department.IsDeleted = true;
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess($"You have successfully deleted the department '{department.Name}'!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminDepartmentService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Recover the department.
    /// </summary>
    /// <param name="id">The ID of the department to recover.</param>
    /// <returns>The result of the recovery operation.</returns>
    public async Task<ApiResult> RecoverDepartmentAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists == null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Same lookup as delete; deleted departments must be found here for recovery to work.
            var department = await _context.Departments.Where(query => query.Id == id && query.UserId == parentId).FirstOrDefaultAsync();

            if (department == null)
            {
                return ApiResult.ResponseSuccess($"No department found!");
            }

            // Recovering a department that is not deleted returns Conflict, mirroring the
            // double-delete check.
            if (!department.IsDeleted)
            {
                return ApiResult.ResponseConflict("The department has already been recovered.");
            }

            // Clearing the flag restores the department with whatever links it still had when
            // deleted.
            department.IsDeleted = false;
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess($"You have successfully recovered the department '{department.Name}'!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminDepartmentService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
