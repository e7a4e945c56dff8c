/*
 * Four incident notification kinds with no explicit numbers, so declaration order assigns 0 to 3
 * and reordering the members changes those values.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum NotificationTypeEnum
{
    [Display(Name = "New Incident")]      NewIncident,
    [Display(Name = "Incident Awaiting")] IncidentAwaiting,
    [Display(Name = "Approaching Deadline")] ApproachingDeadline,
    [Display(Name = "Overdue Deadline")]  OverdueDeadline,
}
