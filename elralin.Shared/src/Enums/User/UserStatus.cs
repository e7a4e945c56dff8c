/*
 * User account states numbered 0 to 6 with Display labels; Pending is 0 and so is the default for
 * an unset status.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.User
{
    public enum UserStatus
    {
        [Display(Name = "Pending")]
        Pending = 0,
        [Display(Name = "Active")]
        Active = 1,
        [Display(Name = "InActive")]
        InActive = 2,
        [Display(Name = "Suspended")]
        Suspended = 3,
        [Display(Name = "Locked")]
        Locked = 4,
        [Display(Name = "Invited")]
        Invited = 5,
        [Display(Name = "Uninvited")]
        Uninvited = 6
    }
}
