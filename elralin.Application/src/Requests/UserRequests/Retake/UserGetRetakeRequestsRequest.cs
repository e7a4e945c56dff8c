/*
 * Extends the paged request with optional search text and an optional query type.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.UserRequests.Retake;

public class UserGetRetakeRequestsRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public GetRetakeRequestsQueryType? QueryType { get; set; }
}
