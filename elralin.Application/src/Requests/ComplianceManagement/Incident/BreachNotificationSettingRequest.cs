/*
 * Holds optional breach notification settings. Every property is nullable, so each field can stay
 * unset and be told apart from an explicit value such as IsNotApplicable = false.
 */
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class BreachNotificationSettingRequest
    {
        public BreachNotificationTypeEnum? NotificationType { get; set; }
        public DateTime? InternalDeadline { get; set; }
        public bool? IsNotApplicable { get; set; }
        public string? NotApplicableNote { get; set; }
        public string? Note { get; set; }
        public BreachNotificationStatusEnum? Status { get; set; }
    }
}
