/*
 * Step progress states NotStarted (0, the default), InProgress (1) and Implemented (2), with
 * display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceStepStatusEnum
    {
        [Display(Name = "Not Started")]
        NotStarted,
        [Display(Name = "In Progress")]
        InProgress,
        [Display(Name = "Implemented")]
        Implemented
    }
}
