/*
 * Compliance assessment instance progress: InProgress is 0 and the default, and Completed is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceAssessmentInstanceStatus
    {
        [Display(Name = "In Progress")]
        InProgress,
        [Display(Name = "Completed")]
        Completed
    }
}
