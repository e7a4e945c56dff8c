/*
 * Adds a non-nullable query type, which defaults to the enum's zero value.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.UserRequests.LearningRequests;
public partial class GetLearningPathDetailRequest
{
    public GetLearningPathDetailQueryType QueryType { get; set; }
}
