/*
 * Adds a query type and category filter inputs (a flag, optional category ids and an UnCategorized
 * flag) to the partial GetLearningPathsRequest.
 */
using elralin.Application.Contracts;
using elralin.Shared.Messages;
using OneOf;
using OneOf.Types;

namespace elralin.Application.Requests.AdminRequests.LearningPathRequests;

public partial class GetLearningPathsRequest
{
    public GetLearningPathsRequestQueryType QueryType { get; set; }
    
    public bool IsCategoryFilterEnabled { get; set; }

    public ICollection<Guid>? CategoryIds { get; set; }
    
    public bool UnCategorized { get; set; }
}
