/*
 * Adds a query type and status filter; both non-nullable, so they default to zero.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.UserRequests.LearningRequests;
public partial class GetAllLearningPathRequest
{
    public GetAllLearningPathRequestQueryType QueryType { get; set; }
    public LearningPathStatusFilterEnum Status { get; set; }
}
