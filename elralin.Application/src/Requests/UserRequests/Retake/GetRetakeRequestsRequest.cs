/*
 * Defines a user's paged retake-request query, typed to return a PagedResult of
 * UserRetakeRequestsResponse, with an optional field selector and a validator that adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses.UserResponses.RetakeResponses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.UserRequests.Retake;

public class GetRetakeRequestsRequest : PaginatedQueryRequestBase, IQuery<PagedResult<UserRetakeRequestsResponse>>
{
    /// <summary>
    /// Nullable; a request that omits it keeps null rather than All.
    /// </summary>
    public GetRetakeRequestsQueryType? QueryType { get; set; }
}

public enum GetRetakeRequestsQueryType
{
    All,
    TrainingName,
    RequestReason,
    Score,
    Category,
    Type
}

public class GetRetakeRequestsRequestValidator : GetRequestValidator<GetRetakeRequestsRequest>
{
    public GetRetakeRequestsRequestValidator()
    {
    }
}
