/*
 * Paged location list query carrying optional search text and a LocationQueryType value.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.AdminRequests.LocationRequests;

public class LocationListRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public LocationQueryType QueryType { get; set; }
}
