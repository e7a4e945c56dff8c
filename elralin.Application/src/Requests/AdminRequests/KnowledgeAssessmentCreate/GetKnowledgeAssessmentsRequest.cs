/*
 * Paged assessment list query with optional search text, a query type, and category filter inputs:
 * a flag, an optional list of category ids and an UnCategorized flag.
 */
using elralin.Application.Contracts;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;

public class GetKnowledgeAssessmentsRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    
    public KnowledgeAssessmentsQueryType QueryType { get; set; }
    
    public bool IsCategoryFilterEnabled { get; set; }

    public ICollection<Guid>? CategoryIds { get; set; }
    
    public bool UnCategorized { get; set; }
}
