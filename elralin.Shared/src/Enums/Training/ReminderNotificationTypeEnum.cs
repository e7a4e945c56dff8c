/*
 * Reminder delivery channel, either Email = 0 or Phone = 1.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training;
public enum ReminderNotificationTypeEnum
{
    [Display(Name = "Email")]
    Email = 0,
    [Display(Name = "Phone")]
    Phone = 1,
}
