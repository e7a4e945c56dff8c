/*
 * Assessment instance kinds: Annual (0, the default) or Supplemental (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceAssessmentInstanceType
    {
        [Display(Name = "Annual")]
        Annual,
        [Display(Name = "Supplemental")]
        Supplemental
    }
}
