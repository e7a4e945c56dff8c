/*
 * Assessment template status: Active (0, the default value) or Future (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceAssessmentTemplateStatus
    {
        [Display(Name = "Active")]
        Active,
        [Display(Name = "Future")]
        Future
    }
}
