/*
 * Manages the users of the caller's organisation: it switches a user's status, lists users, reads
 * one user, assigns a role to a set of users and re-sends an invitation. Every method except the
 * invitation resend first gets the caller from the current-user accessor and checks that the
 * caller still has a row in Users. It then asks the parent extractor for the organisation id and
 * limits each user, role and team query to rows carrying that id. Changes go through the shared
 * database context, and audit entries are written only after the save they describe has succeeded.
 * Any exception becomes a server-error result that carries the inner exception's message when
 * there is one, which is where Entity Framework puts the wrapped database error.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Logging;
using elralin.Shared.Abstractions;
using MediatR;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Enums;
using elralin.Shared.Enums.User;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using elralin.Application.Requests.RoleAndPermissionRequests;

namespace elralin.Application.Services.AdminServices.RoleAndPermission;

public partial class UserService : IUserService, IAppService
{
    /// <summary>
    /// Switches the target user between Active and InActive and reports the new status in the
    /// message, without returning user data. Example: an Active user becomes InActive and is
    /// audited; an InActive user becomes Active and each training assigned to them gets a new
    /// domain event.
    /// </summary>
    public async Task<ApiResult<UserDetailResponse>> UpdateUserStatusAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            // A caller whose id is no longer in Users is answered as having no session, even
            // though the request carried an identity.
            var userInDb = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (userInDb is null)
            {
                return ApiResult<UserDetailResponse>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The query matches on both id and ParentId, so a user from another organisation gets
            // the same not-found answer as an id that does not exist.
            var userDetails = await _context.Users
                .Include(query => query.UserRoles)
                .ThenInclude(userRole => userRole.Role)
                .Include(query => query.TeamUsers)
                .ThenInclude(query => query.Team)
                .Where(query => query.Id == id && query.ParentId == parentId)
                .FirstOrDefaultAsync();

            if (userDetails is null)
            {
                return ApiResult<UserDetailResponse>.ResponseNotFound("No user found on the server!");
            }

            // UPDATE USER STATUS
            var previousStatus = userDetails.Status;
            // Any status other than Active becomes Active, so a user in some third state is
            // activated by this call.
            var status = ((userDetails.Status == UserStatus.Active) ? UserStatus.InActive : UserStatus.Active);
            userDetails.Status = status;
            // The status is saved before the audit entry and the training events are produced, so
            // if this save throws, neither follow-up step runs.
            await _context.SaveChangesAsync();

            // Log deactivation to audit trail
            if (status == UserStatus.InActive)
            {
                // This runs after the save, so the audit trail records only a deactivation that
                // was actually stored.
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.UserDeactivated,
                    $"User '{userDetails.FirstName}' was deactivated",
                    userInfo.Id,
                    userDetails.Id);
            }

            // When user is ACTIVATED, re-add any assigned trainings they should have
            if (status == UserStatus.Active && previousStatus != UserStatus.Active)
            {
                // Every assignment for the user is loaded together with its assignee, assigner and
                // training, and the event constructed below receives the whole assignment.
                var userTrainings = await _context.AssignedTrainings
                    .Include(at => at.AssignedTo)
                    .Include(at => at.AssignedBy)
                    .Include(at => at.Training)
                    .Where(at => at.AssignedToId == userDetails.Id)
                    .ToListAsync();

                foreach (var assignedTraining in userTrainings)
                {
                    assignedTraining.AddDomainEvent(new AssignedTrainingToUser(assignedTraining));
                }

                // A second save is issued only when events were attached; with no assignments
                // there is nothing new on the tracked entities to write.
                if (userTrainings.Any())
                {
                    await _context.SaveChangesAsync();
                }
            }

            return ApiResult<UserDetailResponse>.ResponseSuccess(
                $"You have successfully updated the user status to '{status.ToString()}'.");
        }
        catch (Exception ex)
        {
            return ApiResult<UserDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns every user in the caller's organisation with a role name and team names. Passing
    /// true keeps only users who hold at least one role whose name is not "Users". Example: a user
    /// with roles {Users} is left out and one with {Users, Admin} is kept. A user with no roles is
    /// also left out, because Any over an empty set is false.
    /// </summary>
    public async Task<ApiResult<ICollection<UserDetailResponse>>> GetAllUsersAsync(bool getOnlyComplianceUsers = false)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var findUser = await _context.Users.FirstOrDefaultAsync(x => x.Id == userInfo.Id);
            if (findUser is null)
            {
                return ApiResult<ICollection<UserDetailResponse>>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            ICollection<User> users;

            if (getOnlyComplianceUsers)
            {
                users = await _context.Users
                    .Where(x => x.ParentId == parentId)
                    .Include(x => x.UserRoles)
                    .ThenInclude(x => x.Role)
                    .Include(x => x.TeamUsers)
                    .ThenInclude(query => query.Team)
                    .Where(x => x.UserRoles.Any(x => x.Role.Name != "Users"))
                    .ToListAsync();
            }
            else
            {
                // Neither query applies an IsDeleted condition; the flag is copied into each
                // response item instead.
                users = await _context.Users
                    .Where(x => x.ParentId == parentId)
                    .Include(x => x.UserRoles)
                    .ThenInclude(x => x.Role)
                    .Include(x => x.TeamUsers)
                    .ThenInclude(query => query.Team)
                    .ToListAsync();
            }

            // Mapping happens in memory after ToListAsync, so the Include calls above decide which
            // navigations are loaded. Role takes only the first role row: a user with several
            // roles shows one name, and a user with none gets null.
            var usersResponse = users.Select(user => new UserDetailResponse
            {
                Id = user.Id,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email.Address,
                Role = user.UserRoles.FirstOrDefault()?.Role?.Name,
                Teams = user.TeamUsers?.Select(query => query.Team.Name).ToList(),
                Status = user.Status.ToString(),
                Designation = user.Designation,
                IsDeleted = user.IsDeleted,
                Is2FaEnabled = user.Is2FaEnabled,
            }).ToList();

            // An organisation with no matching users still gets a success result, with an empty
            // collection.
            return ApiResult<ICollection<UserDetailResponse>>.ResponseSuccess(usersResponse);
        }
        catch (Exception ex)
        {
            return ApiResult<ICollection<UserDetailResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Reads one user of the caller's organisation and maps it into the same shape the list
    /// endpoint uses.
    /// </summary>
    public async Task<ApiResult<UserDetailResponse>> GetUserByIdAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var findUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (findUser is null)
            {
                return ApiResult<UserDetailResponse>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            
            var userDetails = await _context.Users
                .Include(query => query.UserRoles)
                .ThenInclude(userRole => userRole.Role)
                .Include(query => query.TeamUsers)
                .ThenInclude(query => query.Team)
                .Where(query => query.Id == id && query.ParentId == parentId)
                .FirstOrDefaultAsync();

            if (userDetails is null)
            {
                return ApiResult<UserDetailResponse>.ResponseNotFound("No user found on the server!");
            }

            // Role is the first loaded role's name, or null when the user has no role rows; Teams
            // lists the names of the loaded team rows.
            var userResult = new UserDetailResponse
            {
                Id = userDetails.Id,
                FirstName = userDetails.FirstName,
                LastName = userDetails.LastName,
                Email = userDetails.Email.Address,
                Role = userDetails.UserRoles.FirstOrDefault()?.Role?.Name,
                Teams = userDetails.TeamUsers?.Select(query => query.Team.Name)?.ToList(),
                Status = userDetails.Status.ToString(),
                Designation = userDetails.Designation,
                IsDeleted = userDetails.IsDeleted,
                Is2FaEnabled = userDetails.Is2FaEnabled,
            };

            return ApiResult<UserDetailResponse>.ResponseSuccess(userResult);
        }
        catch (Exception ex)
        {
            return ApiResult<UserDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Makes the listed users the complete set of holders of this role inside the caller's
    /// organisation. Example: role R is held by A and B and the request lists B and C. The rows of
    /// A and B are removed and rows for B and C are added, so A loses R, B keeps it and C gains it.
    /// Other roles held by the listed users are not touched.
    /// </summary>
    public async Task<ApiResult> UpdateUserRole(UpdateUserRoleRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            if(await _context.Users.FirstOrDefaultAsync((query) => query.Id == userInfo.Id) == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The role must belong to the organisation, matched through its UserId against the
            // parent id; a role from another organisation is answered with a conflict, not a
            // not-found.
            var role = await _context.Roles.FirstOrDefaultAsync(query => query.Id == request.RoleId && query.UserId == parentId);
            if (role == null)
            {
                return ApiResult.ResponseConflict($"No role found against the provided role id '{request.RoleId}'");
            }

            // All ids are checked, with one query per id, before anything is removed or added, so
            // the first id outside the organisation ends the call with no changes made.
            foreach (var userId in request.UserIdList)
            {
                var belongsToOrganisation = await _context.Users
                    .AnyAsync(u => u.Id == userId && u.ParentId == parentId);
                if (!belongsToOrganisation)
                {
                    return ApiResult.ResponseNotFound("No user found on the server!");
                }
            }

            // Remove existing assignments of the role within the organisation
            var existingRoles = await _context.UserRoles
                .Where(x => x.RoleId == request.RoleId &&
                            _context.Users.Any(u => u.Id == x.UserId && u.ParentId == parentId))
                .ToListAsync();
            // Only rows for this role whose user is in the same organisation are selected, through
            // the subquery on Users, so holders in other organisations keep the role.
            if (existingRoles is not null && existingRoles.Any())
            {
                _context.UserRoles.RemoveRange(existingRoles);
            }

            var userRoleList = new List<UserRole>();

            foreach (var userId in request.UserIdList)
            {
                var userRole = new UserRole
                {
                    RoleId = request.RoleId,
                    UserId = userId,
                    IsDeleted = false
                };

                userRoleList.Add(userRole);
            }

            // The removals and additions are staged and then written together by the single
            // SaveChangesAsync below.
            await _context.UserRoles.AddRangeAsync(userRoleList);

            var result = await _context.SaveChangesAsync();
            // SaveChangesAsync returns the number of affected rows. Zero occurs when the role had
            // no holders in the organisation and the user list is empty, and that case is answered
            // as not modified.
            if (result == 0)
            {
                return ApiResult.ResponseNotModified("Unable to update User Role.");
            }

            // Log each role change to audit trail
            foreach (var userId in request.UserIdList)
            {
                // One audit entry is written for each listed user, only after the save succeeded;
                // users who lost the role get no entry here.
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.RoleOrPermissionChanged,
                    $"Role changed",
                    actorUserId: userInfo.Id,
                    targetUserId: userId);
            }

            return ApiResult.ResponseSuccess("User role updated successfully.");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Re-sends the invitation to a user who is not Active. A new invitation token is generated,
    /// handed to a UserInvited domain event on the user, and then saved.
    /// </summary>
    public async Task<ApiResult> ResendInvitationEmailAsync(ResendInvitationEmailRequest request)
    {
        try
        {
            // The request's own validation runs first, so a request that fails it never reaches
            // the database.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            // The user is looked up by id alone, with parent and roles loaded. Guid.Parse throws
            // on an id that is not a GUID, and the catch turns that into a server error.
            var user = await _context.Users.Include(q => q.Parent)
                .Include(q => q.UserRoles)
                .ThenInclude(q => q.Role)
                .FirstOrDefaultAsync(u => u.Id == Guid.Parse(request.UserId));
            if (user == null)
            {
                return ApiResult.ResponseNotFound($"No account found against the user id '{request.UserId}'");
            }

            // Any status other than Active passes this check, so an InActive user can be sent the
            // invitation again.
            if (user.Status == UserStatus.Active)
            {
                return ApiResult.ResponseConflict("Your account has been already activated.");
            }

            var token = _tokenGenerator.GenerateVerificationToken(user, TokenTypeEnum.Invitation);
            user.AddDomainEvent(new UserInvited(user, token));
            // Setting UpdatedAt also gives the save below a change on the user row alongside the
            // attached event.
            user.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess(
                $"Invitation email has been re-sent to '{user.Email.Address}'. " +
                "Please check your inbox and follow the instructions to complete the account activation.");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
