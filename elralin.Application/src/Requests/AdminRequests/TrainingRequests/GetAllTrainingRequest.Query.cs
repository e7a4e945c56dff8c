/*
 * Defines the admin's paged training-list query, typed through IQuery to return a PagedResult of
 * GetAllTrainingResponse, with an optional field selector and a validator that adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class GetAllTrainingRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetAllTrainingResponse>>
{
    /// <summary>
    /// Nullable; if it is unset it stays null and does not fall back to All.
    /// </summary>
    public GetAllTrainingRequestQueryType? QueryType { get; set; }
}

public enum GetAllTrainingRequestQueryType
{
    All,
    Title,
    InitiatedType,
    CreatedByName,
    CreatedAt,
    TotalModulesCount,
    Status,
    LinkedAssessment,
    AssignedTo
}

public class GetAllTrainingRequestValidator : GetRequestValidator<GetAllTrainingRequest>
{
    public GetAllTrainingRequestValidator()
    {

    }
}
