/*
 * Carries one breach notification status. If it is never set, it holds the enum's zero value.
 */
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class ChangeBreachNotificationStatusRequest
    {
        public BreachNotificationStatusEnum Status { get; set; }
    }
}
