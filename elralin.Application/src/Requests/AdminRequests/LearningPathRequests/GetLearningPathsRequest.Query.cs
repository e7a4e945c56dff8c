/*
 * Gives the partial GetLearningPathsRequest its paging base and IQuery typing for a PagedResult of
 * LearningPathListResponse, and declares its selector enum and a validator with no rules of its
 * own.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.AdminRequests.LearningPathRequests;

public partial class GetLearningPathsRequest : PaginatedQueryRequestBase, IQuery<PagedResult<LearningPathListResponse>>
{
}

/// <summary>
/// Values follow declaration order from All = 0, so inserting a member shifts the numbers of every
/// member after it.
/// </summary>
public enum GetLearningPathsRequestQueryType
{
    All,
    Title,
    Description,
    VisibilityStatus,
    CreatedBy,
    CreatedAt,
    UpdatedAt,
    AssigneeType,
    AssessmentName
}
public class GetLearningPathsRequestValidator : GetRequestValidator<GetLearningPathsRequest>
{
    public GetLearningPathsRequestValidator()
    {
    }
}
