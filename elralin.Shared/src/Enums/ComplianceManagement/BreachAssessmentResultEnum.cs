/*
 * Outcome of a breach assessment: a breach, not a breach, or still pending at value 2.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum BreachAssessmentResultEnum
    {
        [Display(Name = "Breach")]
        Breach = 0,

        [Display(Name = "Not a Breach")]
        NotABreach = 1,

        [Display(Name = "Pending")]
        Pending = 2
    }
}
