/*
 * Adds a learning path id and an optional status filter to the partial paged query for one path's
 * detail, typed to a PagedResult of UserLearningPathDetailResponse, along with selector and status
 * enums and an empty validator.
 */
using System;
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.UserRequests.LearningRequests
{
    public partial class GetLearningPathDetailRequest : PaginatedQueryRequestBase, IQuery<PagedResult<UserLearningPathDetailResponse>>
    {
        /// <summary>
        /// Not nullable, so an omitted id arrives as Guid.Empty.
        /// </summary>
        public Guid LearningPathId { get; set; }
        /// <summary>
        /// Nullable, so leaving it unset is distinct from choosing All.
        /// </summary>
        public LearningPathStatusFilterEnum? Status { get; set; }
    }


    public enum GetLearningPathDetailQueryType
    {
        All,
        TrainingName,
        Category,
        Status
    }

    public enum LearningPathStatusFilterEnum
    {
        All,
        Pending,
        InProgress,
        Completed,
        Expired
    }

    public class GetLearningPathDetailRequestValidator : GetRequestValidator<GetLearningPathDetailRequest>
    {
        public GetLearningPathDetailRequestValidator()
        {
        }
    }
}
