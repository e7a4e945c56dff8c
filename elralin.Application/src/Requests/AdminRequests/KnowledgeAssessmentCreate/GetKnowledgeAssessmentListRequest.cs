/*
 * Declares the paged query for listing knowledge assessments, typed through IQuery to yield a
 * PagedResult of KnowledgeAssessmentListResponse, along with its selector enum and a validator
 * that adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Requests.AdminRequests.RetakeRequests;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate
{
    public class GetKnowledgeAssessmentListRequest : PaginatedQueryRequestBase, IQuery<PagedResult<KnowledgeAssessmentListResponse>>
    {
        /// <summary>
        /// Nullable, so leaving it unset is distinct from choosing All, the enum's zero value.
        /// </summary>
        public KnowledgeAssessmentsQueryType? QueryType { get; set; }
    }

    public enum KnowledgeAssessmentsQueryType
    {
        All,
        AssessmentName,
        CreatedBy,
        CreatedAt

    }

    public class GetKnowledgeAssessmentListRequestValidator : GetRequestValidator<GetKnowledgeAssessmentListRequest>
    {
        /// <summary>
        /// Adds no rules; any checks come from the base validator.
        /// </summary>
        public GetKnowledgeAssessmentListRequestValidator()
        {
        }
    }
}
