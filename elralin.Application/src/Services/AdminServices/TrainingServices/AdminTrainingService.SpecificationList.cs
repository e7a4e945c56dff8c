/*
 * Returns one page of training list entries with per-training progress and optional feedback
 * summaries. A specification built from the request filters and pages the trainings, and loads
 * modules or questions only when sorting by their counts. The page is mapped to responses, and the
 * caller's attempts for those trainings are fetched in one query. Each response then gets a
 * completion percentage and, when asked for, rating, comment and assessment summaries. Some sort
 * types depend on these computed values, so they are applied in memory afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Interfaces;
using elralin.Infrastructure.Interfaces.Base;
using elralin.Shared.Abstractions;
using elralin.Shared.Authorization;
using elralin.Shared.Constants;
using elralin.Shared.Enums.Common;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Helpers;
using elralin.Shared.Helpers.Pdf;
using elralin.Shared.Localization;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
     public async Task<ApiResult<PagedResult<TrainingListResponse>>> GetAllAsync(
        GetAllTrainingRequest request, TrainingCategoryEnum type, CancellationToken cancellationToken)
    {
        User? user = null;
        var userId = Guid.Empty;
        if (request.LoggedInUserId != null)
        {
            // An id that does not parse falls back to Guid.Empty, and that value is then used for
            // both the user lookup and the attempts query.
            userId = Guid.TryParse(request.LoggedInUserId, out var userGuid)
                ? userGuid
                : Guid.Empty;
            user = await _unitOfWork.UserRepository.GetByExternalIdAsync(userId, cancellationToken);
        }

        // Specify what to include
        var spec = new GetTrainingListSpecification(request, request.AuditorialSortType, type)
        {
            IncludeModules = request.AuditorialSortType != null &&
                             request.AuditorialSortType.Value == AuditorialSortTypes.ModulesCount,
            IncludeQuestions = request.AuditorialSortType != null &&
                               request.AuditorialSortType.Value == AuditorialSortTypes.QuestionsCount
        };

        var sortBuilder = new QuerySortBuilder<Training>();
        spec.ApplySorting(sortBuilder);

        // Only the requested page comes back, but TotalCount still reflects every matching
        // training.
        var trainings =
            await _unitOfWork.TrainingRepository.ListAsync(spec, request.PageNo, request.PageSize,
                cancellationToken: cancellationToken);

        var trainingResponses = _mapper.Map<List<TrainingListResponse>>(trainings.Data);

        var endUserGuid = Guid.NewGuid();
        // Attempts for every training on the page are loaded at once, with page 1 and int.MaxValue
        // as the size, so paging never drops an attempt. GetCompletionPercentage then works from
        // this shared in-memory list.
        var trainingAttempts = (await _unitOfWork.UserTrainingAttempRepository
            .ListAsync(
                new UserTrainingAttemptsSpec(userId, Guid.Empty, trainings.Data.Select(x => x.ExternalId).ToList(),
                    true),
                1,
                int.MaxValue, cancellationToken: cancellationToken)).Data;

        // When sorting by completion, only the percentage is computed. Rating, comment and
        // assessment summaries are not loaded, even if the request flags ask for them.
        if (request.AuditorialSortType is not null && request.AuditorialSortType.Value ==
            AuditorialSortTypes.Completion)
        {
            foreach (var trainingResponse in trainingResponses)
            {
                trainingResponse.EndUserCompletionPercentage =
                    GetCompletionPercentage(trainingResponse, trainingAttempts, request.LoggedInUserId != null);
            }
        }
        else
        {
            // Each response gets its own async lambda, and Task.WhenAll awaits them all. The
            // lookups for different trainings can therefore overlap, and each lambda writes only
            // to its own response.
            var trainingTasks = trainingResponses.Select(async trainingResponse =>
            {
                trainingResponse.EndUserCompletionPercentage = GetCompletionPercentage(trainingResponse,
                    trainingAttempts, request.LoggedInUserId != null);

                if (request.Ratings)
                {
                    trainingResponse.RatingSummary = await GetRatingsAsync(endUserGuid,
                        SubjectTypeEnum.Training, trainingResponse.Id, cancellationToken);
                }

                if (request.Comments)
                {
                    trainingResponse.CommentSummary = await GetCommentCount(endUserGuid,
                        SubjectTypeEnum.Training, trainingResponse.Id, cancellationToken);
                }

                if (request.Assessments)
                {
                    trainingResponse.AssessmentSummary = await GetAssessmentCount(endUserGuid,
                        SubjectTypeEnum.Training, trainingResponse.Id, cancellationToken);
                }
            });

            await Task.WhenAll(trainingTasks);
        }

        if (request.AuditorialSortType is not null)
        {
            // This reordering happens after the database has paged the results, so it only sorts
            // items within the current page, in ascending order. Popularity treats a missing
            // comment summary as 0. Rating orders by the one-point count, and a missing summary
            // gives null, which sorts first. Module and question counts fall to the default arm,
            // which keeps the order from the specification.
            trainingResponses = request.AuditorialSortType.Value switch
            {
                AuditorialSortTypes.Completion => trainingResponses.OrderBy(x =>
                    x.EndUserCompletionPercentage).ToList(),
                AuditorialSortTypes.Popularity => trainingResponses.OrderBy(x => x.CommentSummary?.Count ?? 0)
                    .ToList(),
                AuditorialSortTypes.Rating => trainingResponses
                    .OrderBy(x => x.RatingSummary?.Ratings.OnePointCount).ToList(),
                _ => trainingResponses
            };
        }

        // Paging metadata comes from the database result, not from the in-memory list.
        var response = new PagedResult<TrainingListResponse>
        {
            Data = trainingResponses,
            PageNo = trainings.PageNo,
            PageSize = trainings.PageSize,
            TotalCount = trainings.TotalCount
        };
        return ApiResult<PagedResult<TrainingListResponse>>.Success(response);
    }
}
