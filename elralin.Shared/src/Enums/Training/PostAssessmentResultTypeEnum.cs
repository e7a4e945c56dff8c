/*
 * Outcome kinds following an assessment, numbered 0 to 3; the Display names match the identifiers,
 * so the UI labels equal the ToString output.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum PostAssessmentResultTypeEnum
    {
        [Display(Name = "Pass")]
        Pass = 0,
        [Display(Name = "Fail")]
        Fail = 1,
        [Display(Name = "NoAttemptRemaining")]
        NoAttemptRemaining = 2,
        [Display(Name = "Completed")]
        Completed = 3,
    }
}
