/*
 * Gives the partial GetAllLearningPathRequest its paging base and IQuery typing for a PagedResult
 * of UserLearningPathListResponse, and declares its three-member selector and a validator that
 * adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using FluentValidation;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.UserRequests.LearningRequests
{
    public partial class GetAllLearningPathRequest : PaginatedQueryRequestBase, IQuery<PagedResult<UserLearningPathListResponse>>
    {
    }

    public enum GetAllLearningPathRequestQueryType
    {
        All,
        Title,
        Description
    }


    /// <summary>
    /// Empty constructor; any checks come from the GetRequestValidator base.
    /// </summary>
    public class GetAllLearningPathRequestValidator : GetRequestValidator<GetAllLearningPathRequest>
    {
        public GetAllLearningPathRequestValidator()
        {
        }
    }
}
