/*
 * Adds an optional string Id to the paging fields of PagedRequest.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class GetAllTrainingHistoryRequest : PagedRequest
{
    public string? Id { get; set; }
}
