/*
 * Updates a user's profile and memberships and soft-deletes users, both only within the caller's
 * organisation. Both methods get the caller, check that the caller's row exists, and get the
 * organisation id from the parent extractor. They then load the target only when its ParentId
 * matches that id. Before changing anything, the update checks the referenced role, teams,
 * departments and locations against the same organisation. It then replaces the role, team,
 * department and location rows as a whole instead of merging them. Role changes and removals are
 * written to the security audit log after the matching save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.RoleAndPermission;

public partial class UserService : IUserService, IAppService
{
    /// <summary>
    /// Profile fields and the role swap are written by a first save, and the team, department and
    /// location rows are replaced and written by a second save. Example of the replace rule: a user
    /// in teams T1 and T2 whose request lists only T3 ends up in T3 alone. A request with Teams
    /// null ends up in no team.
    /// </summary>
    public async Task<ApiResult<UserDetailResponse>> UpdateUserAsync(Guid id ,UpdateUserRequest request)
    {
        try
        {
            // Request validation runs before the session check, so an invalid body gets a bad
            // request even when there is no live caller row.
            await request.ValidateAsync();
            if (!request.IsValid)
            { 
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            
            // Retrieve the current user's information
            var userInfo = _currentUser.GetCurrentUser();


            var authExist = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (authExist is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var userDetails = await _context.Users
                .Include(query => query.UserRoles)
                .ThenInclude(userRole => userRole.Role)
                .Include(query => query.TeamUsers)
                .ThenInclude(query => query.Team)
                .FirstOrDefaultAsync(query => query.Id == id && query.ParentId == parentId);

            if (userDetails == null)
            {
                return ApiResult.ResponseNotFound("No user found on the server!");
            }
            
            // Guid.Parse throws when RoleId is not a GUID, and the catch turns that into a server
            // error; a role of another organisation gets a conflict.
            var role = await _context.Roles.FirstOrDefaultAsync(query =>
                query.Id == Guid.Parse(request.RoleId) && query.UserId == parentId);

            if (role == null)
            {
                return ApiResult.ResponseConflict(
                    $"No role found against the provided role id '{request.RoleId}'");
            }

            // Validate teams
            if (request.Teams != null)
            {
                // Validate team IDs
                if (request.Teams.Any(t => !Guid.TryParse(t.TeamId, out var teamId) || teamId == Guid.Empty))
                {
                    // Any team id that does not parse, or that is the empty GUID, rejects the
                    // whole request before the database is queried.
                    return ApiResult.ResponseBadRequest(
                        "One or more provided team ID(s) are not valid GUIDs.");
                }
            }

            // Validate teams if provided
            if (request.Teams != null)
            {
                // Convert valid team IDs to GUIDs
                var teamGuids = request.Teams
                    .Select(t => Guid.TryParse(t.TeamId, out var guid) ? guid : Guid.Empty)
                    .Where(guid => guid != Guid.Empty)
                    .ToList();

                var validTeams = await _context.Teams
                    .Where(t => teamGuids.Contains(t.Id)  && t.UserId == parentId)
                    .ToListAsync();

                // The number of rows found is compared with the number of request entries, so a
                // team id listed twice also fails: two entries for one team find one row, and 1 is
                // not 2.
                if (validTeams.Count != request.Teams.Count)
                {
                    return ApiResult.ResponseBadRequest(
                        "One or more provided team ID(s) are invalid, Please provide a valid team id inorder to create a new user.");
                }
            }

            // Validate departments if provided
            if (request.Departments != null)
            {
                // Department ids get no separate format check. An id that does not parse becomes
                // the empty GUID and is dropped, and the count check below then fails. Example:
                // one unparseable id and one valid id find one department against two requested.
                var departmentGuids = request.Departments
                    .Select(d => Guid.TryParse(d.DepartmentId, out var guid) ? guid : Guid.Empty)
                    .Where(guid => guid != Guid.Empty)
                    .ToList();

                var validDepartments = await _context.Departments
                    .Where(d => departmentGuids.Contains(d.Id) && d.UserId == parentId)
                    .ToListAsync();

                if (validDepartments.Count != request.Departments.Count)
                {
                    return ApiResult.ResponseBadRequest(
                        "One or more provided department ID(s) are invalid, Please provide a valid department id inorder to create a new user.");
                }
            }

            // Validate locations if provided
            if (request.Locations != null)
            {
                // Locations follow the same rule as departments: ids that do not parse drop out
                // and make the counts differ.
                var locationGuids = request.Locations
                    .Select(l => Guid.TryParse(l.LocationId, out var guid) ? guid : Guid.Empty)
                    .Where(guid => guid != Guid.Empty)
                    .ToList();

                var validLocations = await _context.Locations
                    .Where(l => locationGuids.Contains(l.Id) && l.UserId == parentId)
                    .ToListAsync();

                if (validLocations.Count != request.Locations.Count)
                {
                    return ApiResult.ResponseBadRequest(
                        "One or more provided location ID(s) are invalid, Please provide a valid location id inorder to create a new user.");
                }
            }
            
           

            // Check for duplicate user (by email)
            if (request.Email != userDetails.Email.Address)
            {
                // This runs only when the email changes. It looks for another user in the same
                // organisation who is not deleted and has that address, so a soft-deleted user's
                // address can be taken.
                var duplicateUser = await _context.Users.AnyAsync(u =>
                    u.ParentId == parentId && u.Id != userDetails.Id && u.IsDeleted ==false &&  u.Email.Address == request.Email);
            
                if (duplicateUser)
                {
                    return ApiResult.ResponseConflict(
                        $"The user with email address '{request.Email}' already exists in your organization.");
                }
            }
          
            
            userDetails.FirstName = request.FirstName;
            userDetails.Designation = request.Designation;
            userDetails.SetEmail(request.Email); 
            // A blank or whitespace LastName is stored as null.
            userDetails.LastName = (!string.IsNullOrWhiteSpace(request.LastName)) ?  request.LastName : null;
            // Country code and phone number are kept only as a pair; if either is blank, both are
            // cleared.
            if (!string.IsNullOrWhiteSpace(request.CountryCode) && !string.IsNullOrWhiteSpace(request.PhoneNumber))
            {
                userDetails.CountryCode = request.CountryCode;
                userDetails.PhoneNumber = request.PhoneNumber;
            }
            else
            {
                userDetails.CountryCode = null;
                userDetails.PhoneNumber = null;
            }

            // This second assignment decides the stored Designation: a blank or whitespace value
            // becomes null.
            userDetails.Designation = (!string.IsNullOrWhiteSpace(request.Designation)) ?  request.Designation : null;
            
            // Update the roles
            var oldRoles = await _context.UserRoles
                .Include(ur => ur.Role)
                .Where(q => q.UserId == userDetails.Id)  
                .ToListAsync();

            // The old role names are joined before the rows are removed. With roles "Admin" and
            // "Editor" the string is "Admin, Editor", and with no roles it is empty.
            var oldRoleNames = string.Join(", ", oldRoles.Select(r => r.Role.Name));
            if (oldRoles.Count > 0)
            {
                _context.UserRoles.RemoveRange(oldRoles);
            }

            

            // Add the new role
            _context.UserRoles.Add(new UserRole()
            {
                UserId = userDetails.Id,
                RoleId = Guid.Parse(request.RoleId)
            });

           // Every existing role row is replaced by exactly one row for the requested role, and
           // this save also writes the profile fields set above.
           await _context.SaveChangesAsync();


           var roleName = await _context.Roles.Where(r => r.Id == Guid.Parse(request.RoleId))
               .Select(r => r.Name).FirstOrDefaultAsync();
            

           // The audit entry is written only when the joined old names differ from the new name.
           // "Admin" to "Admin" logs nothing, while "Admin, Editor" to "Admin" is logged even
           // though Admin is kept.
           if (oldRoleNames != roleName)
           {
                    await _securityAuditLogService.LogAsync(
                        eventType: SecurityAuditEventType.RoleOrPermissionChanged,
                        description: $"{userDetails.FirstName} has changed the role from {oldRoleNames} to {roleName}",
                        actorUserId: userInfo.Id,
                        targetUserId: userDetails.Id
                    );
            }
           
            
            // Update the teams
            var oldTeams = await _context.TeamUsers.Where(query => query.UserId == userDetails.Id).ToListAsync();
            // All current team rows are removed before the requested ones are added, so the
            // request's list becomes the user's full team set.
            if (oldTeams.Count > 0)
            {
                _context.TeamUsers.RemoveRange(oldTeams);
            }


            if (request.Teams != null && request.Teams.Count > 0)
            {
               foreach (var newTeam in request.Teams)
               {
                  _context.TeamUsers.Add(new TeamUser()
                  {                      
                      UserId = userDetails.Id,
                      TeamId = Guid.Parse(newTeam.TeamId)
                  });
               }

            }

            // Update user from departments
            var oldDepartment = await _context.UserDepartments.Where(query => query.UserId == userDetails.Id).ToListAsync();
            // Departments are replaced the same way, so a null or empty list leaves the user with
            // no department.
            if (oldDepartment.Count > 0)
            {
                _context.UserDepartments.RemoveRange(oldDepartment);
            }


            if (request.Departments != null && request.Departments.Count > 0)
            {
                foreach (var newTeam in request.Departments)
                {
                    _context.UserDepartments.Add(new UserDepartment()
                    {
                        UserId = userDetails.Id,
                        DepartmentId = Guid.Parse(newTeam.DepartmentId)
                    });
                }

            }

            // Update user Locations
            var oldLocations = await _context.UserLocations.Where(query => query.UserId == userDetails.Id).ToListAsync();
            // Locations are replaced the same way, so a null or empty list leaves the user with no
            // location.
            if (oldLocations.Count > 0)
            {
                _context.UserLocations.RemoveRange(oldLocations);
            }


            if (request.Locations != null && request.Locations.Count > 0)
            {
                foreach (var newLocation in request.Locations)
                {
                    _context.UserLocations.Add(new UserLocation()
                    {                      
                        UserId = userDetails.Id,
                        LocationId = Guid.Parse(newLocation.LocationId)
                    });
                }
            }


            // Update marks the user entity as modified, and this second save writes the team,
            // department and location changes staged above.
            _context.Users.Update(userDetails);
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess(
                $"You have successfully updated the user '{userDetails.FirstName}'.");
        }
        catch (Exception e)
        {
           // The inner exception's message is preferred, since Entity Framework wraps the database
           // error there.
           return ApiResult.ResponseServerError($"{e.InnerException?.Message ?? e.Message}");
        }
    }

    /// <summary>
    /// Soft-deletes a user of the caller's organisation by setting IsDeleted. The row, its status
    /// and its role, team, department and location rows are left as they are.
    /// </summary>
    public async Task<ApiResult> DeleteUserAsync(Guid id)
    {
        

        try
        {
            // Retrieve the current user's information
            var userInfo = _currentUser.GetCurrentUser();

            var authExist = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (authExist is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var userDetails = await _context.Users
                .Include(query => query.UserRoles)
                .ThenInclude(userRole => userRole.Role)
                .Include(query => query.TeamUsers)
                .ThenInclude(query => query.Team)
                .FirstOrDefaultAsync(query => query.Id == id && query.ParentId == parentId);

            if (userDetails == null)
            {
                return ApiResult.ResponseNotFound("No user found on the server!");
            }
            
            userDetails.IsDeleted = true;    

            // The audit entry comes after this save, so a failing save goes to the catch and
            // leaves no entry. The event type is the one used for deactivation, with a description
            // saying the user was removed.
            await _context.SaveChangesAsync();
            
            await _securityAuditLogService.LogAsync(
                eventType: SecurityAuditEventType.UserDeactivated,
                description: $"User '{userDetails.FirstName}' was removed from the organization",
                actorUserId: userInfo.Id,
                targetUserId: userDetails.Id
            );
            
            return ApiResult.ResponseSuccess($"You have successfully removed the user '{userDetails.FirstName}'.");

        }
        catch (Exception e)
        {
            return ApiResult.ResponseServerError($"{e.InnerException?.Message ?? e.Message}");
        }
    }
}
