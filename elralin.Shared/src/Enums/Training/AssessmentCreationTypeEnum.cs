/*
 * Labels how an assessment was created, uploaded or manual, with explicit numbers and Display
 * names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum AssessmentCreationTypeEnum
    {
        [Display(Name = "Uploaded")]
        Uploaded = 0,
        [Display(Name = "Manual")]
        Manual = 1,
    }
}
