/*
 * Two-state notification progress; Pending is 0, so it is also the enum's default value.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum BreachNotificationStatusEnum
    {
        [Display(Name = "Pending")]
        Pending = 0,

        [Display(Name = "Completed")]
        Completed = 1
    }
}
