/*
 * Extends PagedRequest with optional search text, a query type and a status filter for listing
 * knowledge assessments.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.UserRequests.UserKnowldege;

public class GetAllKnowledgeAssessmentRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public UserKnowledgeAssessmentQueryType QueryType { get; set; }
    public KnowledgeAssessmentStatusFilterEnum Status { get; set; }
}
