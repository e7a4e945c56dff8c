/*
 * Paged query for a user's trainings, with a training type, optional search text and a query type
 * from the enum below. It also takes an enable flag, category ids and an uncategorized flag for
 * category filtering.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Requests.UserRequests.UserTrainings;

public class GetAllUserTrainingRequest : PagedRequest
{
    public TrainingQueryTypeEnum TrainingType { get; set; }
    public string? SearchQuery { get; set; }
    public GetAllUserTrainingRequestQueryType QueryType { get; set; }

    public bool IsCategoryFilterEnabled { get; set; }
    public ICollection<Guid>? CategoryIds { get; set; }
    public bool UnCategorized { get; set; }
}

public enum GetAllUserTrainingRequestQueryType
{
    All,
    TrainingName,
    AssignedBy,
    AssignedAt,
    Status
}
