/*
 * Separates an assessment tied to a training from a standalone one; the Display names repeat the
 * identifiers.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum AssessmentTypeEnum
    {
        [Display(Name = "TrainingAssessment")]
        TrainingAssessment = 0,
        [Display(Name = "OnlyAssessment")]
        OnlyAssessment = 1,
    }
}
