/*
 * Policy review state: PendingReview (0, the default) or Reviewed (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum PolicyStatus
    {
        [Display(Name = "PendingReview")]
        PendingReview,
        [Display(Name = "Reviewed")]
        Reviewed
    }
}
