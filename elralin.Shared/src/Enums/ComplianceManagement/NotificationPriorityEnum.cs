/*
 * Four priority levels rising from Low at 0 to Critical at 3, so comparing the numbers orders them
 * by priority.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum NotificationPriorityEnum
    {
        [Display(Name = "Low")]
        Low = 0,

        [Display(Name = "Medium")]
        Medium = 1,

        [Display(Name = "High")]
        High = 2,

        [Display(Name = "Critical")]
        Critical = 3
    }
}
