/*
 * Parties to notify after a breach, each with a Display label; the media option's label limits it
 * to counts of 500 or more.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum BreachNotificationTypeEnum
    {
        [Display(Name = "Notify Covered Entity (if BA)")]
        NotifyCoveredEntity = 0,

        [Display(Name = "Notify Individuals")]
        NotifyIndividuals = 1,

        [Display(Name = "Notify HHS (OCR)")]
        NotifyHHS = 2,

        [Display(Name = "Notify Media (≥500)")]
        NotifyMedia = 3
    }
}
