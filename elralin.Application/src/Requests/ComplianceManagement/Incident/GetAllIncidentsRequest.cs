/*
 * Extends PagedRequest with incident list filters. The nullable filters can stay unset, while
 * QueryType is a non-nullable enum that holds its zero value when unset. Nothing here validates
 * the date range.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public partial class GetAllIncidentsRequest : PagedRequest
    {
        public string? SearchQuery { get; set; }
        public GetAllIncidentsRequestQueryType QueryType { get; set; }
        public Guid? InvestigatorId { get; set; }
        public IncidentTypeEnum? IncidentType { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public IncidentStatusEnum? Status { get; set; }
    }
}
