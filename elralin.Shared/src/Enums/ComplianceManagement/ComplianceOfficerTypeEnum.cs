/*
 * Compliance officer rank: Primary is 0 and the enum default, and Secondary is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceOfficerTypeEnum
    {
        [Display(Name = "Primary")]
        Primary,
        [Display(Name = "Secondary")]
        Secondary
    }
}
