/*
 * Declares no members, so it carries no input beyond its type.
 */
namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class GetComplianceOfficersRequest
    {
    }
}
