/*
 * Questionnaire assignment states Sent (0), Viewed (1) and Completed (2), each with a display
 * name.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum AssignedQuestionnaireStatusEnum
    {
        [Display(Name = "Sent")]
        Sent,
        [Display(Name = "Viewed")]
        Viewed,
        [Display(Name = "Completed")]
        Completed
    }
}
