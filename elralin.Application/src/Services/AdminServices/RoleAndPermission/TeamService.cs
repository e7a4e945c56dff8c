/*
 * Manages teams for the signed-in user's account group. It supports creating a team, listing teams
 * page by page, renaming a team and replacing its members, soft deleting and recovering a team,
 * and removing a single member. Every operation first resolves the caller through
 * ICurrentUserProvider and confirms that the user row exists in DatabaseContext. It then maps the
 * caller to a parent id through IExtractParentService. Teams are stored with that parent id as
 * owner and every lookup filters on it, so users that resolve to the same parent see and edit the
 * same teams. Each method catches any exception, logs it and returns a server-error ApiResult
 * instead of throwing.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Contracts;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Services.AdminServices.RoleAndPermission
{
    /// <summary>
    /// Stateless apart from the injected scoped dependencies, so each call works only with the
    /// entities it loads itself through the shared DatabaseContext and saves once at the end.
    /// </summary>
    public class TeamService : ITeamService, IAppService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        /// <summary>
        /// Source of the caller's identity; every method reads its Id before touching any team
        /// data.
        /// </summary>
        private readonly ICurrentUserProvider _currentUser;
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Maps a user id to the parent id that owns teams; used both to scope the caller and to
        /// check that proposed members belong to the same group.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<TeamService> _logger;

        public TeamService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media,
            IJWTService jwtToken,
            ITimezoneHelper timezoneHelper,
            IExtractParentService extractParent,
            ILogger<TeamService> logger)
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

        public async Task<ApiResult<TeamDetailResponse>> CreateTeamAsync(CreateTeamRequest request)
        {
            try
            {
                // Validation runs before any database access, so a malformed request costs no
                // queries and returns the collected validation errors as a bad request.
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult<TeamDetailResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();

                // A token whose user row no longer exists is treated as having no session, even
                // though GetCurrentUser returned an id.
                var doesUserExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (doesUserExists is null)
                {
                    return ApiResult<TeamDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The team is owned by the parent id rather than the caller, so a sub-user
                // creating a team makes it visible to everyone under the same parent.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Guid.Parse throws on a malformed id; that exception is caught below and reported
                // as a server error rather than a bad request. A null Users list becomes an empty
                // list, which creates a team with no members.
                var memberIds = request.Users?.Select(user => Guid.Parse(user.UserId)).ToList() ?? new List<Guid>();

                // Each member is checked one at a time with its own parent lookup, and the first
                // member from another group stops the whole request before anything is added to
                // the context. For example, with members A and B where B resolves to a different
                // parent, the method returns not found and no team is created.
                foreach (var memberId in memberIds)
                {
                    if (await _extractParent.GetParentIdAsync(memberId) != parentId)
                    {
                        return ApiResult<TeamDetailResponse>.ResponseNotFound("One or more of the specified users were not found.");
                    }
                }

                var newTeam = new Team
                {
                    Name = request.Name,
                    UserId = parentId,
                };

                _context.Teams.Add(newTeam);

                if (memberIds.Count > 0)
                {
                    foreach (var memberId in memberIds)
                    {
                        // Duplicate ids in the request are not collapsed, so each occurrence adds
                        // its own TeamUser row. Each row references newTeam.Id, and the team and
                        // its memberships are written together by the single save below.
                        _context.TeamUsers.Add(new TeamUser { UserId = memberId, TeamId = newTeam.Id });
                    }
                }

                await _context.SaveChangesAsync();

                // Only a message is returned on success; no TeamDetailResponse payload is built
                // from the new team.
                var responseMessage = "You have successfully create a team '" + newTeam.Name + "'!";

                return ApiResult<TeamDetailResponse>.ResponseSuccess(responseMessage);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in TeamService: {Message}", exception.Message);

                // The inner exception's message is preferred because database errors from
                // SaveChangesAsync usually carry the useful detail there; the full exception is
                // still logged above.
                return ApiResult<TeamDetailResponse>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }

        public async Task<ApiResult<PagedResult<TeamListItemResponse>>> GetAllTeamsAsync(PagedRequest request)
        {
            try
            {
                // Timezone, date format and time format come from the caller's JWT and drive the
                // local-time formatting applied after mapping.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var userInfo = _currentUser.GetCurrentUser();

                var doesUserExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (doesUserExists is null)
                {
                    return ApiResult<PagedResult<TeamListItemResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Loads only teams owned by the caller's parent, with each membership and its
                // user, newest first. Paging is applied to this query, so TotalCount reflects all
                // of the group's teams, not just the current page.
                var response = await _context.Teams
                    .Where(query => query.UserId == parentId)
                    .Include(query => query.TeamUsers)
                    .ThenInclude(query => query.User)
                    .OrderByDescending(query => query.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page is reported as not found, including a page number past the last
                // page, rather than as a success with no items.
                if (response.Items.Count == 0)
                {
                    return ApiResult<PagedResult<TeamListItemResponse>>.ResponseNotFound("No teams found on the server!");
                }

                // The mapped timestamps arrive as strings and are reparsed below, so the original
                // timezone information depends on how the mapping profile formats them.
                var mappedResponses = _mapper.Map<List<TeamListItemResponse>>(response.Items);

                // Timestamps that are null or fail DateTime.TryParse are left exactly as the
                // mapper produced them. Parsed ones are converted to the user's timezone and
                // written back in three forms.
                mappedResponses.ForEach(x =>
                {
                    // Convert and format CreatedAt timestamp to local time
                    if (x.CreatedAt != null && DateTime.TryParse(x.CreatedAt, out var createdDate))
                    {
                        var localCreatedDate = _timezoneHelper.ConvertToLocalTime(createdDate, userTimezone);

                        // The combined value joins the two formats with a single space, so a date
                        // format "dd/MM/yyyy" and a time format "HH:mm" give the pattern
                        // "dd/MM/yyyy HH:mm".
                        x.CreatedAt = localCreatedDate.ToString($"{userDateFormat} {userTimeFormat}");
                        x.CreatedAtDate = localCreatedDate.ToString(userDateFormat);
                        x.CreatedAtTime = localCreatedDate.ToString(userTimeFormat);
                    }

                    // Convert and format UpdatedAt timestamp to local time
                    if (x.UpdatedAt != null && DateTime.TryParse(x.UpdatedAt, out var updatedDate))
                    {
                        var localUpdatedDate = _timezoneHelper.ConvertToLocalTime(updatedDate, userTimezone);

                        x.UpdatedAt = localUpdatedDate.ToString($"{userDateFormat} {userTimeFormat}");
                        x.UpdatedAtDate = localUpdatedDate.ToString(userDateFormat);
                        x.UpdatedAtTime = localUpdatedDate.ToString(userTimeFormat);
                    }
                });

                // The page is rebuilt with the mapped items while keeping the totals and paging
                // values from the entity query, so clients see the same counts the database
                // reported.
                var pagedResult = new PagedResult<TeamListItemResponse>(mappedResponses, response.TotalCount, response.PageNumber, response.PageSize);

                return ApiResult<PagedResult<TeamListItemResponse>>.ResponseSuccess(pagedResult);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in TeamService: {Message}", exception.Message);

                return ApiResult<PagedResult<TeamListItemResponse>>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }

        public async Task<ApiResult<TeamDetailResponse>> UpdateTeamAsync(Guid id, UpdateTeamRequest request)
        {
            try
            {
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult<TeamDetailResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }
                var userInfo = _currentUser.GetCurrentUser();

                var doesUserExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (doesUserExists is null)
                {
                    return ApiResult<TeamDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Filtering on both owner and id means a team from another group is reported as
                // not found, the same as a nonexistent id.
                var teamToUpdated = await _context.Teams.Where(query => query.UserId == parentId && query.Id == id).FirstOrDefaultAsync();

                if (teamToUpdated is null)
                {
                    return ApiResult<TeamDetailResponse>.ResponseNotFound("No team found on the server!");
                }

                var memberIds = request.Users?.Select(user => Guid.Parse(user.UserId)).ToList() ?? new List<Guid>();

                // Members are checked before the name is changed, so a rejected member leaves the
                // tracked team untouched and nothing is saved.
                foreach (var memberId in memberIds)
                {
                    if (await _extractParent.GetParentIdAsync(memberId) != parentId)
                    {
                        return ApiResult<TeamDetailResponse>.ResponseNotFound("One or more of the specified users were not found.");
                    }
                }

                teamToUpdated.Name = request.Name;

                // Membership is replaced wholesale: all existing rows are removed and the
                // request's list is added back. Sending an empty or null Users list therefore
                // empties the team. A user kept across the update is removed and re-added as a new
                // row.
                var oldTeamMembers = await _context.TeamUsers.Where(query => query.TeamId == teamToUpdated.Id).ToListAsync();

                if (oldTeamMembers.Count > 0)
                {
                    _context.TeamUsers.RemoveRange(oldTeamMembers);
                }

                if(memberIds.Count > 0)
                {
                    foreach(var memberId in memberIds)
                    {
                        _context.TeamUsers.Add(new TeamUser { UserId = memberId, TeamId = teamToUpdated.Id });
                    }
                }

                // Removals, additions and the rename are committed in one SaveChangesAsync, so the
                // team never ends up persisted with only part of the change.
                await _context.SaveChangesAsync();

                var responseMessage = "You have successfully updated the team '" + teamToUpdated.Name + "'";

                return ApiResult<TeamDetailResponse>.ResponseSuccess(responseMessage);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in TeamService: {Message}", exception.Message);

                return ApiResult<TeamDetailResponse>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }

        public async Task<ApiResult> DeleteTeamAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var doesUserExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (doesUserExists is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Deletion is scoped the same way as updates, so only teams owned by the caller's
                // parent can be removed.
                var teamToBeRemoved = await _context.Teams.Where(query => query.UserId == parentId && query.Id == id).FirstOrDefaultAsync();

                if (teamToBeRemoved is null)
                {
                    return ApiResult.ResponseNotFound("No team found on the server!");
                }

                // This is a soft delete. The row and its TeamUser memberships stay in place, which
                // lets RecoverTeamAsync restore the team with its members intact.
                teamToBeRemoved.IsDeleted = true;

                await _context.SaveChangesAsync();

                var responseMessage = "You have successfully removed the team '" + teamToBeRemoved.Name + "'";

                return ApiResult.ResponseSuccess(responseMessage);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in TeamService: {Message}", exception.Message);

                return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }

        public async Task<ApiResult> RemoveUserAsync(Guid teamId, Guid userId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var doesUserExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (doesUserExists is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // TeamUsers are included so the membership to remove can be found in memory from
                // the loaded team instead of through a second query.
                var teamToBeRemoved = await _context.Teams
                    .Where(query => query.UserId == parentId && query.Id == teamId)
                    .Include(query => query.TeamUsers)
                    .FirstOrDefaultAsync();

                if (teamToBeRemoved is null)
                {
                    return ApiResult.ResponseNotFound("No team found on the server!");
                }

                // Matches on the member's user id within this team only; a user who is in other
                // teams but not in this one is reported as not a member.
                var userToBeRemoved = teamToBeRemoved.TeamUsers?.FirstOrDefault(query => query.UserId == userId);

                if(userToBeRemoved == null)
                {
                    return ApiResult.ResponseNotFound("The specified user is not a member of the team.");
                }

                // Only the single membership row is deleted; the user and the team themselves are
                // unchanged.
                _context.TeamUsers.Remove(userToBeRemoved);

                await _context.SaveChangesAsync();

                var responseMessage = "You have successfully removed the team '" + teamToBeRemoved.Name + "'";

                return ApiResult.ResponseSuccess(responseMessage);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in TeamService: {Message}", exception.Message);

                return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }

        public async Task<ApiResult> RecoverTeamAsync(Guid teamId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var doesUserExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (doesUserExists is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Uses the synchronous FirstOrDefault, so this lookup blocks the calling thread
                // while the query runs, unlike the awaited queries in the other methods.
                var teamToBeRemoved = _context.Teams?.FirstOrDefault(query => query.UserId == parentId && query.Id == teamId);

                if (teamToBeRemoved is null)
                {
                    return ApiResult.ResponseNotFound("No team found on the server!");
                }

                // Clears the soft-delete flag set by DeleteTeamAsync. Calling it on a team that is
                // not deleted still saves and reports success.
                teamToBeRemoved.IsDeleted = false;

                await _context.SaveChangesAsync();

                // The success message names the team whose flag was cleared.
                var responseMessage = "You have successfully recovered the user '" + teamToBeRemoved.Name + "'";

                return ApiResult.ResponseSuccess(responseMessage);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in TeamService: {Message}", exception.Message);

                return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }
    }
}
