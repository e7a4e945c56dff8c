/*
 * Manages the roles that belong to an account's parent: creating, listing, fetching, renaming,
 * deleting and changing a role's status. Every public method takes the same path: validate the
 * request where there is one, read the caller from the current-user provider, confirm that user
 * still has a row in Users, and resolve the parent id that owns the roles. Role lookups are then
 * filtered by Role.UserId equal to that parent id, so users who share a parent see and edit the
 * same roles. All changes are staged on the shared DatabaseContext and written by one
 * SaveChangesAsync per method. Outcomes come back as ApiResult values, and any exception is logged
 * and turned into a server-error result.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.RoleAndPermission
{
    /// <summary>
    /// Built with a primary constructor whose parameters are copied into readonly fields; the
    /// methods reach the database only through _context.
    /// </summary>
    public class RoleService(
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
        ILogger<RoleService> logger) : IRoleService, IAppService
    {
        private readonly IDateTimeService _dateTimeService = dateTimeService;
        private readonly IHashService _hashService = hashService;
        private readonly ITokenClaimsService _tokenClaimsService = tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser = currentUser;
        private readonly DatabaseContext _context = context;
        private readonly IConfiguration _configuration = configuration;
        private readonly IFileStorageService _fileStorage = fileStorage;
        private readonly IMapper _mapper = mapper;
        private readonly IMediaAttachmentUploadService _media = media;
        private readonly IExtractParentService _extractParent = extractParent;
        private readonly ILogger<RoleService> _logger = logger;

        /// <summary>
        /// Creates a role under the caller's parent and gives it every permission of that parent
        /// whose name marks it as a view or all permission.
        /// </summary>
        public async Task<ApiResult<RoleResponse>> CreateRoleAsync(CreateRoleRequest request)
        {
            try
            {
                // Validation runs before any database access, so a request that fails validation
                // costs no queries and returns the collected errors as a bad request.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult<RoleResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Finding no row for the id in the current session is treated as having no login
                // at all, not as a missing resource.
                var userInfo = _currentUser.GetCurrentUser();
                var query1 = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (query1 == null)
                {
                    return ApiResult<RoleResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Roles are owned by the parent id rather than the caller's own id, which is why
                // the duplicate check and the new role both use parentId.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // The reserved name is compared after ToLower, so "Admin" and "ADMIN" are rejected
                // as well as "admin".
                if (request.Name.ToLower() == "admin")
                {
                    return ApiResult<RoleResponse>.ResponseConflict($"Sorry! You cannot create a role with the name 'Admin'");
                }

                // Only roles of the same parent that are not soft-deleted count as duplicates, so
                // the name of a deleted role can be used again.
                var query = await _context.Roles.Where(query => query.UserId == parentId && query.Name == request.Name && !query.IsDeleted).FirstOrDefaultAsync();
                if (query != null)
                {
                    return ApiResult<RoleResponse>.ResponseConflict($"There is already a role named as '{request.Name}' on the server.");
                }

                var userRole = new Role()
                {
                    Name = request.Name,
                    UserId = parentId,
                };

                // Add only starts tracking the role; nothing is written until SaveChangesAsync
                // below.
                _context.Roles.Add(userRole);

                // A substring match picks the default permissions, for example "orders.view" and
                // "reports.all" match while "orders.edit" does not; if the parent has none, the
                // role is saved with no permissions.
                var requiredPermissions = await _context.Permissions.Where(query => query.UserId == parentId && (query.Name.Contains(".view") || query.Name.Contains(".all"))).ToListAsync();

                foreach (var requiredPermission in requiredPermissions)
                {
                    // The link points to the role object rather than to an id, so Entity Framework
                    // fills in the key when the role and all its links are inserted in the same
                    // SaveChangesAsync call.
                    var rolePermission = new RolePermission
                    {
                        Role = userRole,
                        Permission = requiredPermission
                    };
                    _context.RolePermissions.Add(rolePermission);
                }

                await _context.SaveChangesAsync();

                // The success result carries only a message; the new role is not mapped into a
                // RoleResponse.
                return ApiResult<RoleResponse>.ResponseSuccess($"You have successfully create a role '{userRole.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in RoleService: {Message}", ex.Message);
                // The inner exception's message is preferred when there is one, so a database
                // error wrapped by Entity Framework reports the database's own text instead of the
                // wrapper's.
                return ApiResult<RoleResponse>.ResponseServerError(ex.InnerException != null ? $"{ex.InnerException.Message}" : $"{ex.Message}");
            }
        }

        /// <summary>
        /// Lists the parent's live roles, newest first, for display.
        /// </summary>
        public async Task<ApiResult<List<RoleResponse>>> GetRolesAsync()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var query1 = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (query1 == null)
                {
                    return ApiResult<List<RoleResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Soft-deleted roles and the role named exactly "admin" are left out of the list.
                var query = await _context.Roles.OrderByDescending(query => query.CreatedAt).Where(query => query.IsDeleted == false && query.UserId == parentId && query.Name != "admin").ToListAsync();
                // An empty list is reported as not found instead of as a success with no items.
                if (query.Count == 0)
                {
                    return ApiResult<List<RoleResponse>>.ResponseNotFound("No role found on the server!");
                }

                // The entities are turned into responses through the AutoMapper profiles
                // registered for Role.
                return ApiResult<List<RoleResponse>>.ResponseSuccess(_mapper.Map<List<RoleResponse>>(query));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in RoleService: {Message}", ex.Message);
                return ApiResult<List<RoleResponse>>.ResponseServerError(ex.InnerException != null ? $"{ex.InnerException.Message}" : $"{ex.Message}");
            }
        }

        /// <summary>
        /// Fetches one role by id, but only when it belongs to the caller's parent; a role of
        /// another parent is reported as not found, the same as a missing one.
        /// </summary>
        public async Task<ApiResult<RoleResponse>> GetRoleByIdAsync(Guid roleId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var query1 = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (query1 == null)
                {
                    return ApiResult<RoleResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var query = await _context.Roles.Where(query => query.Id == roleId && query.UserId == parentId).FirstOrDefaultAsync();
                if (query == null)
                {
                    return ApiResult<RoleResponse>.ResponseNotFound("No role found on the server!");
                }

                return ApiResult<RoleResponse>.ResponseSuccess(_mapper.Map<RoleResponse>(query));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in RoleService: {Message}", ex.Message);
                return ApiResult<RoleResponse>.ResponseServerError(ex.InnerException != null ? $"{ex.InnerException.Message}" : $"{ex.Message}");
            }
        }

        /// <summary>
        /// Renames a role of the caller's parent, under the same reserved-name rule that creation
        /// uses.
        /// </summary>
        public async Task<ApiResult<RoleResponse>> UpdateRoleAsync(UpdateRoleRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult<RoleResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var query1 = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (query1 == null)
                {
                    return ApiResult<RoleResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // This check comes before the lookup, so the reserved name is refused even when
                // the id matches no role.
                if (request.Name.ToLower() == "admin")
                {
                    return ApiResult<RoleResponse>.ResponseConflict($"Sorry! You cannot create/update a role with the name 'Admin'");
                }

                var role = await _context.Roles.Where(query => query.Id == request.Id && query.UserId == parentId).FirstOrDefaultAsync();
                if (role == null)
                {
                    return ApiResult<RoleResponse>.ResponseNotFound("No role found on the server!");
                }

                role.Name = request.Name;
                // Update marks the tracked entity as modified, so SaveChangesAsync writes the new
                // name.
                _context.Roles.Update(role);

                await _context.SaveChangesAsync();

                return ApiResult<RoleResponse>.ResponseSuccess($"You have successfully updated a role '{role.Name}'");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in RoleService: {Message}", ex.Message);
                return ApiResult<RoleResponse>.ResponseServerError(ex.InnerException != null ? $"{ex.InnerException.Message}" : $"{ex.Message}");
            }
        }

        /// <summary>
        /// Removes a role together with its user assignments and permission links in one save.
        /// </summary>
        public async Task<ApiResult> DeleteAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var query1 = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (query1 == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Ownership is checked on the role itself; the link tables below are then filtered
                // by role id alone.
                var role = await _context.Roles.Where(query => query.Id == id && query.UserId == parentId).FirstOrDefaultAsync();
                if (role == null)
                {
                    return ApiResult.ResponseNotFound($"No role found against the id '{id}'");
                }

                // Existing assignments are loaded and removed so that no user is left linked to a
                // role that no longer exists.
                var userRolesForRole = await _context.UserRoles.Where(ur => ur.RoleId == id).ToListAsync();
                if (userRolesForRole.Any())
                {
                    _context.UserRoles.RemoveRange(userRolesForRole);
                }

                // Permission links are cleared in the same way before the role itself is removed.
                var rolePermissionsForRole = await _context.RolePermissions.Where(rp => rp.RoleId == id).ToListAsync();
                if (rolePermissionsForRole.Any())
                {
                    _context.RolePermissions.RemoveRange(rolePermissionsForRole);
                }

                // This is a hard delete, unlike the IsDeleted flag that the queries above filter
                // on; the link removals and the role removal are all sent in the one
                // SaveChangesAsync.
                _context.Roles.Remove(role);
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"You have successfully deleted the role '{role.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in RoleService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException != null ? $"{ex.InnerException.Message}" : $"{ex.Message}");
            }
        }

        /// <summary>
        /// Sets the status of a role of the caller's parent to the value in the request.
        /// </summary>
        public async Task<ApiResult> UpdateRoleStauts(UpdateRoleStatusRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var query1 = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (query1 == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var role = await _context.Roles.Where(query => query.Id == request.RoleId && query.UserId == parentId).FirstOrDefaultAsync();
                if (role == null)
                {
                    return ApiResult.ResponseNotFound("No role found on the server!");
                }

                role.RoleStatus = request.Status;
                _context.Roles.Update(role);
                // SaveChangesAsync returns the number of entries written; a result of zero is
                // reported as not found with an update-failure message.
                var Result = await _context.SaveChangesAsync();
                if (Result == 0)
                {
                    return ApiResult.ResponseNotFound("Unable to update Status");
                }
                return ApiResult.ResponseSuccess($"Role status updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in RoleService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException != null ? $"{ex.InnerException.Message}" : $"{ex.Message}");
            }
        }
    }
}
