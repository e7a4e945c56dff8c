/*
 * Impact levels rising from NoneMinimal (0) through Moderate (1) to HighCritical (2), each with a
 * display name.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum OperationalImpactEnum
    {
        [Display(Name = "None / Minimal impact")]
        NoneMinimal,
        [Display(Name = "Moderate impact")]
        Moderate,
        [Display(Name = "High / Critical impact")]
        HighCritical
    }
}
