/*
 * Adds search text and two enum filters to PagedRequest. The enums are non-nullable, so unset ones
 * hold their zero values.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public partial class GetUserIncidentsRequest : PagedRequest
    {
        public string? SearchQuery { get; set; }
        public GetUserIncidentsQueryType QueryType { get; set; }
        public UserIncidentStatusFilterEnum Status { get; set; }
    }
}
