/*
 * Paged query for learning path records with optional search text and status filter.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.AdminRequests.LearningPathRequests;

public class GetLearningPathRecordsRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public string? FilterByStatus { get; set; }
}
