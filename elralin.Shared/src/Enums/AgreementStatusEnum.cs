/*
 * Agreement states with display names; values run 0 to 3 in declaration order, with Draft first.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum AgreementStatusEnum
    {
        [Display(Name ="Draft")]
        Draft,
        [Display(Name = "Sent")]
        Sent,
        [Display(Name = "Viewed")]
        Viewed,
        [Display(Name = "Completed")]
        Completed,
    }
}
