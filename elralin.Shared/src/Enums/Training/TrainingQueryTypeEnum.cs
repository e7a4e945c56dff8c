/*
 * Query kinds for trainings, numbered 0 to 5; All is 0, so an unset value selects All.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training;

public enum TrainingQueryTypeEnum
{
    [Display(Name = "All")]
    All = 0,
    [Display(Name = "Pending")]
    Pending = 1,
    [Display(Name = "InProgress")]
    InProgress = 2,
    [Display(Name = "Completed")]
    Completed = 3,
    [Display(Name = "Scheduled")]
    Scheduled = 4,
    [Display(Name = "Expired")]
    Expired = 5
}
