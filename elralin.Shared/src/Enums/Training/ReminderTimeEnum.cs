/*
 * Reminder timing options numbered 0 to 5; the labels give offsets from publication, except for
 * CustomDateAndTime.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training;
public enum ReminderTimeEnum
{
    [Display(Name = "An Hour After Published")]
    AfterHour = 0,
    [Display(Name = "End of Day After Published")]
    EndOfDay = 1,
    [Display(Name = "Day After Published")]
    AfterDay = 2,
    [Display(Name = "Coming Monday after Published")]
    ComingMonday = 3,
    [Display(Name = "Week After Published")]
    AfterWeek = 4,
    /// <summary>
    /// This label names a chosen date and time rather than an offset.
    /// </summary>
    [Display(Name = "Custom Date & Time")]
    CustomDateAndTime = 5,
}
