/*
 * Carries an optional closure summary. Null is accepted and nothing here validates it.
 */
namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class CloseIncidentRequest
    {
        public string? ClosureSummary { get; set; }
    }
}
