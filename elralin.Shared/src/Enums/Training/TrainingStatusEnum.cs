/*
 * Training publication states numbered 0 to 3; unlike AssessmentVisibilityStatusEnum it adds
 * Scheduled, so Archived is 3 here, not 2.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum TrainingStatusEnum
    {
        [Display(Name = "Published")]
        Published = 0,
        [Display(Name = "Draft")]
        Draft = 1,
        [Display(Name = "Scheduled")]
        Scheduled = 2,
        [Display(Name = "Archived")]
        Archived = 3,
    }
}
