using elralin.Application.Contracts;

namespace elralin.Application.Requests.UserRequests.LearningRequests;
/// <summary>
/// QueryType is non-nullable, so an omitted value becomes the enum default.
/// </summary>
public class GetLearningPathDetailRequest : PagedRequest
{
    public string? SearchQuery {get; set; }
    public GetLearningPathDetailQueryType QueryType { get; set; }
}
