/*
 * Defines a user's paged knowledge-assessment query, typed to return a PagedResult of
 * UserKnowledgeAssessmentListResponse, with two optional filters (a field selector and a status)
 * and a validator that adds no rules.
 */
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;
using elralin.Application.Responses.UserResponses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.UserRequests.UserKnowldege
{
    public class GetUserKnowledgeAssessmentListRequest : PaginatedQueryRequestBase, IQuery<PagedResult<UserKnowledgeAssessmentListResponse>>
    {
        public UserKnowledgeAssessmentQueryType? QueryType { get; set; }

        /// <summary>
        /// Nullable with no initializer, so an unset status stays null and is distinct from All.
        /// </summary>
        public KnowledgeAssessmentStatusFilterEnum? Status { get; set; }
    }

    public enum UserKnowledgeAssessmentQueryType
    {
        All,
        AssessmentName,
    }

    /// <summary>
    /// Values follow declaration order from All = 0 to NotStarted = 4.
    /// </summary>
    public enum KnowledgeAssessmentStatusFilterEnum
    {
        All,
        Completed,
        Failed,
        InProgress,
        NotStarted

    }

    public class GetUserKnowledgeAssessmentListRequestValidator : GetRequestValidator<GetUserKnowledgeAssessmentListRequest>
    {
        public GetUserKnowledgeAssessmentListRequestValidator()
        {

        }
    }
}
