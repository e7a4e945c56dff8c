/*
 * Defines a user's paged training-list query, typed to return a PagedResult of
 * GetAllUserTrainingResponse, with an optional field selector and a validator that adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;


namespace elralin.Application.Requests.UserRequests.UserTrainings;

public class GetAllUserTrainingRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetAllUserTrainingResponse>>
{
    public GetAllUserTrainingRequestQueryType? QueryType { get; set; }
}

/// <summary>
/// Values follow declaration order, from All = 0 through Status = 4.
/// </summary>
public enum GetAllUserTrainingRequestQueryType
{
    All,
    TrainingName,
    AssignedBy,
    AssignedAt,
    Status
}

public class GetAllUserTrainingRequestValidator : GetRequestValidator<GetAllUserTrainingRequest>
{
    public GetAllUserTrainingRequestValidator()
    {
    }
}
