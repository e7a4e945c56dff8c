/*
 * Reminder repeat interval, either Daily = 0 or Weekly = 1, with Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training;
public enum ReminderRecurrenceTypeEnum
{
    [Display(Name = "Daily")]
    Daily = 0,
    [Display(Name = "Weekly")]
    Weekly = 1,
}
