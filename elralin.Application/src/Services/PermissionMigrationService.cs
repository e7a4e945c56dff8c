/*
 * Brings each top-level user's stored permissions in line with the admin and user permission name
 * constants. Missing permissions are created and obsolete ones are deleted along with their role
 * links. Roles that already hold a course permission from before the General/Compliance split get
 * the newer course permissions. Every non-deleted role that holds any permission is then given
 * each expected permission. Changes accumulate in the shared context and are written only by the
 * single save at the end of the public entry point.
 */
using elralin.Infrastructure.Data.Context;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.UserAggregate;
using Microsoft.EntityFrameworkCore;
using elralin.Shared.Enums;

namespace elralin.Application.Services
{
    /// <summary>
    /// Holds no state besides the injected context, so all added and removed entities stay tracked
    /// until a caller saves.
    /// </summary>
    public class PermissionMigrationService
    {
        private readonly DatabaseContext _context;

        public PermissionMigrationService(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Only users with a null ParentId are migrated; permissions and roles of child users are
        /// not touched here.
        /// </summary>
        public async Task MigrateAllUsersPermissionsAsync()
        {
            // Get all top-level users (no parent)
            var clientContactUsers = await _context.Users
                .Where(u => u.ParentId == null)
                .ToListAsync();

            foreach (var user in clientContactUsers)
            {
                // Calls run one after another because they share one context, and the helper does
                // not save between users.
                await MigrateUserPermissionsAsync(user.Id);
            }

            // A single save commits every user's inserts and deletes together, so an exception
            // before this point leaves nothing written by this service.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Works in stages: it creates missing permissions, upgrades legacy course roles, deletes
        /// obsolete permissions, and then fills in role assignments. Lookups use both the loaded
        /// rows and the newly created entities, because nothing has been saved yet.
        /// </summary>
        private async Task MigrateUserPermissionsAsync(Guid userId)
        {
            // Admin names come from each entry's Name, while user names come from the second tuple
            // item of each entry.
            var expectedAdminPermissions = elralin.Shared.Constants.AdminPermissionNames.All.Select(p => p.Name).ToList();
            var expectedUserPermissions = elralin.Shared.Constants.UserPermissionNames.All.Select(p => p.Item2).ToList();

            // Get existing permissions for this user
            var existingPermissions = await _context.Permissions
                .Where(p => p.UserId == userId)
                .ToListAsync();

            // This set uses the default case-sensitive comparison, so a stored name that differs
            // only in case counts as missing here.
            var existingNames = existingPermissions.Select(p => p.Name).ToHashSet();

            // Find missing admin permissions by name and create them
            var missingAdminPerms = expectedAdminPermissions
                .Where(name => !existingNames.Contains(name))
                .Select(name => new Permission
                {
                    Name = name,
                    Index = elralin.Shared.Constants.AdminPermissionNames.GetIndexByPermissionName(name),
                    UserId = userId,
                    Type = PermissionType.Admin
                })
                .ToList();

            // Find missing user permissions by name and create them
            var missingUserPerms = expectedUserPermissions
                .Where(name => !existingNames.Contains(name))
                .Select(name => new Permission
                {
                    Name = name,
                    Index = elralin.Shared.Constants.UserPermissionNames.GetIndexByPermissionName(name),
                    UserId = userId,
                    Type = PermissionType.User
                })
                .ToList();

            // New permissions are only tracked at this point and have no saved identity, so later
            // steps refer to them by object rather than by id.
            var allNewPerms = missingAdminPerms.Concat(missingUserPerms).ToList();
            if (allNewPerms.Any())
            {
                // These permissions become inserts when the caller saves.
                await _context.Permissions.AddRangeAsync(allNewPerms);
            }

            // Grant the General/Compliance course permissions to roles that
            // still carry the old course permissions.
            await UpgradeLegacyCoursePermissionsAsync(userId, existingPermissions, missingAdminPerms);

            // Handle obsolete permissions (in DB but not in constants)
            var allExpected = expectedAdminPermissions.Concat(expectedUserPermissions).ToHashSet();
            // An existing permission is obsolete when its exact name appears in neither constant
            // list, whatever its Type.
            var obsolete = existingPermissions.Where(p => !allExpected.Contains(p.Name)).ToList();
            if (obsolete.Any())
            {
                // Remove role-permission assignments first
                var obsoleteIds = obsolete.Select(p => p.Id).ToList();
                // Role links that point at obsolete permissions are queried from the database, not
                // from loaded roles, so links on deleted roles are caught too.
                var rolePermsToRemove = await _context.RolePermissions
                    .Where(rp => obsoleteIds.Contains(rp.PermissionId))
                    .ToListAsync();
                if (rolePermsToRemove.Any())
                {
                    _context.RolePermissions.RemoveRange(rolePermsToRemove);
                }
                // The permissions are queued for removal after their role links, so both deletions
                // go in the same save.
                _context.Permissions.RemoveRange(obsolete);
            }

            // Build unique permission maps - one permission per name per user
            var adminPermsByName = existingPermissions
                .Where(p => p.Type == PermissionType.Admin)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            
            // Add newly created admin permissions to the map
            foreach (var perm in missingAdminPerms)
            {
                // A newly created permission replaces any entry with the same name. With
                // case-insensitive keys, a stored "X.View" and a new "x.view" share one slot.
                adminPermsByName[perm.Name] = perm;
            }
            
            // When a user holds duplicate names of the same Type, only the first row of each group
            // is used for new role links.
            var userPermsByName = existingPermissions
                .Where(p => p.Type == PermissionType.User)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            
            // Add newly created user permissions to the map
            foreach (var perm in missingUserPerms)
            {
                userPermsByName[perm.Name] = perm;
            }

            // Handle role mappings - ensure roles have correct permission assignments
            var roles = await _context.Roles
                .Where(r => r.UserId == userId && !r.IsDeleted)
                .Include(r => r.RolePermissions)
                .ThenInclude(rp => rp.Permission)
                .ToListAsync();

            // A role with permissions A only, given expected admin [A, B] and user [C], ends up
            // linked to A, B and C.
            foreach (var role in roles)
            {
                // Only process roles that already have permissions
                if (!role.RolePermissions.Any())
                    continue;

                // Check existing assignments by permission name
                var existingAssignments = role.RolePermissions
                    .Where(rp => rp.Permission != null && !obsolete.Contains(rp.Permission))
                    .Select(rp => rp.Permission.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Add missing admin permissions
                foreach (var permName in expectedAdminPermissions)
                {
                    // A name missing from the admin map is skipped, which happens only when no
                    // Admin-type permission with that name exists or was created.
                    if (!existingAssignments.Contains(permName) && adminPermsByName.TryGetValue(permName, out var permission))
                    {
                        _context.RolePermissions.Add(new RolePermission
                        {
                            RoleId = role.Id,
                            Permission = permission
                        });
                        // The name is recorded so that a name appearing in both lists is not
                        // linked twice to the same role.
                        existingAssignments.Add(permName);
                    }
                }

                // Add missing user permissions
                foreach (var permName in expectedUserPermissions)
                {
                    // The user-permission pass works like the admin pass but looks names up in the
                    // User-type map.
                    if (!existingAssignments.Contains(permName) && userPermsByName.TryGetValue(permName, out var permission))
                    {
                        _context.RolePermissions.Add(new RolePermission
                        {
                            RoleId = role.Id,
                            Permission = permission
                        });
                        existingAssignments.Add(permName);
                    }
                }
            }
        }

        // Course permission names that predate the General/Compliance split.
        // Roles that still carry these are granted the General and Compliance
        // counterparts; the old assignments are not revoked here.
        private static readonly string[] LegacyCoursePermissionNames = new[]
        {
            "training-management.courses.view",
            "training-management.courses.create",
            "training-management.courses.update",
            "training-management.courses.delete",
            "training-management.courses.visibility.all",
            "training-management.courses.visibility.team",
            "training-management.courses.visibility.self",
        };

        /// <summary>
        /// Holds fourteen names, a general and a compliance variant for each of the seven legacy
        /// names.
        /// </summary>
        private static readonly string[] NewCoursePermissionNames = new[]
        {
            "training-management.courses.general.view",
            "training-management.courses.general.create",
            "training-management.courses.general.update",
            "training-management.courses.general.delete",
            "training-management.courses.general.visibility.all",
            "training-management.courses.general.visibility.team",
            "training-management.courses.general.visibility.self",
            "training-management.courses.compliance.view",
            "training-management.courses.compliance.create",
            "training-management.courses.compliance.update",
            "training-management.courses.compliance.delete",
            "training-management.courses.compliance.visibility.all",
            "training-management.courses.compliance.visibility.team",
            "training-management.courses.compliance.visibility.self",
        };

        /// <summary>
        /// Adds links only and removes nothing. It runs before obsolete permissions are deleted, so
        /// existingPermissions still lists every stored row at that point.
        /// </summary>
        private async Task UpgradeLegacyCoursePermissionsAsync(
            Guid userId,
            List<Permission> existingPermissions,
            IEnumerable<Permission> missingAdminPerms)
        {
            // Matching ignores case, so a legacy name stored in a different case still counts.
            var legacyNamesSet = new HashSet<string>(LegacyCoursePermissionNames, StringComparer.OrdinalIgnoreCase);

            // Roles are queried here, separately from the later role pass in the caller.
            var roles = await _context.Roles
                .Where(r => r.UserId == userId && !r.IsDeleted)
                .Include(r => r.RolePermissions)
                .ThenInclude(rp => rp.Permission)
                .ToListAsync();

            // Build a name -> permission lookup covering both pre-existing admin
            // permissions and the newly-created ones from this run.
            var adminPermsByName = existingPermissions
                .Where(p => p.Type == PermissionType.Admin)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            // New admin permissions override stored ones of the same name, which mirrors the
            // caller's map.
            foreach (var perm in missingAdminPerms)
            {
                adminPermsByName[perm.Name] = perm;
            }

            foreach (var role in roles)
            {
                // A role qualifies if any linked permission has a legacy name. One match is enough
                // to trigger the upgrade.
                var hasLegacy = role.RolePermissions.Any(rp =>
                    rp.Permission != null && legacyNamesSet.Contains(rp.Permission.Name));
                if (!hasLegacy)
                    continue;

                // Every current link counts, obsolete ones included, so an already present new
                // name is never linked a second time.
                var existingNames = role.RolePermissions
                    .Where(rp => rp.Permission != null)
                    .Select(rp => rp.Permission.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                foreach (var newName in NewCoursePermissionNames)
                {
                    if (existingNames.Contains(newName))
                        continue;
                    // A new course name is only granted if an Admin-type permission with that name
                    // exists for the user or was just created.
                    if (!adminPermsByName.TryGetValue(newName, out var perm))
                        continue;

                    _context.RolePermissions.Add(new RolePermission
                    {
                        RoleId = role.Id,
                        Permission = perm,
                    });
                    // Recording the name keeps the set in step with the links queued for this
                    // role.
                    existingNames.Add(newName);
                }
            }
        }
    }
}
