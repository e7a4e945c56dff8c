/*
 * Carries one incident ID, and nothing here rejects Guid.Empty.
 */
namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class GetIncidentDetailRequest
    {
        public Guid IncidentId { get; set; }
    }
}
