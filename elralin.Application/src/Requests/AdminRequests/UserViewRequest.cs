/*
 * Adds a search text and a query type string to PagedRequest's paging fields.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.AdminRequests;
public class UserViewRequest : PagedRequest
{
    public string SearchQuery {  get; set; }    
    public string QueryType { get; set; }
}
