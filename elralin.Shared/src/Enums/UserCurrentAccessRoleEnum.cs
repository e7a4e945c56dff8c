/*
 * A user's current access role: Admin (0), User (1), Both (2) or None (3); the default is Admin.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum UserCurrentAccessRoleEnum
    {
        [Display(Name = "Admin")]
        Admin,
        [Display(Name = "User")]
        User,
        [Display(Name = "Both")]
        Both,
        [Display(Name = "None")]
        None
    }
}
