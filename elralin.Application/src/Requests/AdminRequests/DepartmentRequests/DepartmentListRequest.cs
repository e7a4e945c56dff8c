/*
 * Paged department list query that adds a search string and a query type to PagedRequest's paging
 * fields.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.AdminRequests.DepartmentRequests;

public class DepartmentListRequest : PagedRequest
{
    public string SearchQuery { get; set; } = null!;
    public GetDepartmentListRequestQueryType QueryType { get; set; }
}
