using elralin.Application.Abstractions;
using elralin.Application.AdminServices;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using FluentValidation;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.UserRequests.LearningRequests
{
    /// <summary>
    /// Learning paths available to the current user.
    /// </summary>
    public class GetAllLearningPathRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetAllLearningPathRequestResponse>>
    {
        public GetAllLearningPathRequestQueryType? QueryType { get; set; }

    }

    /// <summary>
    /// The user can search learning paths by title or description.
    /// </summary>
    public enum GetAllLearningPathRequestQueryType
    {
        All,
        Title,
        Description
    }


    /// <summary>
    /// Only the inherited base rules apply to this list.
    /// </summary>
    public class GetAllLearningPathRequestValidator : GetRequestValidator<GetAllLearningPathRequest>
    {
        public GetAllLearningPathRequestValidator()
        {
        }
    }
}
