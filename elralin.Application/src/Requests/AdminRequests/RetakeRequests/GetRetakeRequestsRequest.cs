/*
 * Paged query for retake requests with optional search text and an optional
 * AdminGetRetakeRequestsQueryType.
 */
using elralin.Application.Contracts;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.RetakeRequests;

public class GetRetakeRequestsRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public AdminGetRetakeRequestsQueryType? QueryType { get; set; }
}
