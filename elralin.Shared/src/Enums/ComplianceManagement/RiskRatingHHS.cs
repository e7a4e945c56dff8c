/*
 * HHS risk rating ordered High (0) to Low (2), the reverse of RiskLevel's numbering.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum RiskRatingHHS
    {
        [Display(Name = "High")]
        High,
        [Display(Name = "Medium")]
        Medium,
        [Display(Name = "Low")]
        Low
    }
}
