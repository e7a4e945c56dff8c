/*
 * Recipient group: User, Admin, or Both at 2 for the two together.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum NotificationAudienceEnum
{
    [Display(Name = "User")]
    User = 0,

    [Display(Name = "Admin")]
    Admin = 1,

    [Display(Name = "Both")]
    Both = 2
}
