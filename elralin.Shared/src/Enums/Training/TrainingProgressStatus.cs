/*
 * Training progress states numbered 0 to 4.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training;
public enum TrainingProgressStatus
{
    [Display(Name = "Pending")]
    Pending = 0,
    [Display(Name = "In Progress")]
    InProgress = 1,
    [Display(Name = "Completed")]
    Completed = 2,
    [Display(Name = "Overdue")]
    Overdue = 3,
    [Display(Name = "Failed")]
    Failed = 4,
    /// <summary>
    /// Alias for 0, so parsing NotStarted yields Pending; this member has no Display attribute.
    /// </summary>
    NotStarted = Pending
}
