/*
 * Assessment outcome values with Display labels; Pass is 0, so an unset value of this type reads
 * as Pass, not NotAttempted.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum AssessmentStatusEnum
    {
        [Display(Name = "Pass")]
        Pass = 0,
        [Display(Name = "Fail")]
        Fail = 1,
        [Display(Name = "Not Attempted")]
        NotAttempted = 2,
    }
}
