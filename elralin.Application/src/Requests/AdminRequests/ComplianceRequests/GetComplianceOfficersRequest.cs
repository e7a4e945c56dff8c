/*
 * Paged compliance officer query that adds an optional search string and a query type to
 * PagedRequest's paging fields.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.AdminRequests.ComplianceRequests;

public class GetComplianceOfficersRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public ComplianceOfficerQueryTypeEnum QueryType { get; set; }
}
