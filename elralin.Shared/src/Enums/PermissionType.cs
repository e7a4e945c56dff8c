/*
 * Permission kinds with alias members: Admin equals AdminPermission (0), and User equals
 * UserPermission (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum PermissionType
    {
        [Display(Name = "Admin Permission")]
        AdminPermission,
        [Display(Name = "User Permission")]
        UserPermission,

        Admin = AdminPermission,
        User = UserPermission
    }
}
