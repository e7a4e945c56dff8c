/*
 * Builds a version list for one knowledge assessment: the live assessment comes first, followed by
 * each archived history version from newest to oldest. The assessment is looked up through a
 * parent id derived from the signed-in user, so only assessments owned by that parent id and typed
 * as OnlyAssessment are visible. Each version is mapped to a detail response by AutoMapper and
 * then given per-assignee summaries built from that version's assignment records and attempts. Any
 * exception is turned into a server-error result instead of propagating.
 */
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Application.Services.UserServices.TrainingServices;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using OneOf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
    {
       
        public async Task<ApiResult<List<KnowledgeAssessmentDetailWithVerisionResponse>>> GetByIdAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                // The caller must have a matching user row; a missing row returns an unauthorized
                // result before any assessment data is read.
                var userDetails = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (userDetails is null)
                {

                    return ApiResult.ResponseUnauthorized($"There is no active user session found. Please log in to continue.");
                }
                // The parent id, not the caller's own id, is the owner filter for both the live
                // query and the history query below.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Eager-loads the setting, categories and the user, department and team assignment
                // links with their targets, so they are already in memory when the entity is
                // mapped.
                var assessment = await _context.Assessments
                        .Include(q => q.AssessmentSetting)
                        .Include(q => q.KnowledgeAssessmentCategories)
                        .ThenInclude(kac => kac.Category
                            )
                        .Include(q => q.UserAssessments)
                         .ThenInclude(q => q.User)
                        .Include(q => q.DepartmentAssessments)
                         .ThenInclude(q => q.Department)
                         .Include(q => q.TeamAssessments)
                         .ThenInclude(q => q.Team)
                        .FirstOrDefaultAsync(q => q.UserId == parentId && q.Id == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment);

                // Null covers three cases: an unknown id, an assessment owned by another parent
                // id, or an assessment of a different type.
                if (assessment == null)
                {
                    return ApiResult.ResponseNotFound("No assessment found on the server!");
                }
                List<KnowledgeAssessmentDetailWithVerisionResponse> result = new List<KnowledgeAssessmentDetailWithVerisionResponse>();
                var mappedItem = _mapper.Map<KnowledgeAssessmentDetailResponse>(assessment);

                // Runs a separate query for each mapped assignee. Assignees without an assigned
                // record are skipped, so AssigneeDetails can have fewer entries than Assignees.
                foreach (var assignee in mappedItem.Assignees)
                {

                    // If several assigned rows match the same assessment and user, only the first
                    // one returned is used.
                    var assigned = await _context.AssignedAssessments
                        .Where(q => q.AssessmentId == assessment.Id && q.UserId == assignee.Id)
                        .Include(x => x.AssignedAssessmentAttempts)
                        .ThenInclude(x => x.AssessmentResults)
                        .FirstOrDefaultAsync();

                    if (assigned != null)
                    {
                        // Example: attempts scoring 40 (Fail) and 70 (Pass) give TotalAttempts 2,
                        // TotalScore 110 and Status "Pass", because a single passing attempt is
                        // enough. With zero attempts, the count and sum are 0 and Status is
                        // "Fail".
                        mappedItem.AssigneeDetails.Add(new KnowledgeAssessmentUserDetailResponse
                        {
                            Name = assignee.Name,

                            TotalAttempts = assigned.AssignedAssessmentAttempts.Count,
                            TotalScore = assigned.AssignedAssessmentAttempts.Sum(x => x.Score),
                            Status = assigned.AssignedAssessmentAttempts.Any(x => x.Status == AssessmentStatusEnum.Pass) ? "Pass" : "Fail",
                            TotalTimeTaken =
                  TimeTakenExtension.SumAndFormatTimeTaken(
                  assigned.AssignedAssessmentAttempts.Select(x => x.TimeTaken))
                            ,
                            Attempts = assigned.AssignedAssessmentAttempts
                           .OrderBy(x => x.Attempt)
                            .Select(attempt => new KnowledgeAssessmentUserAttemptResponse
                            {
                                Id = attempt.Id,
                                Attempt = attempt.Attempt,
                                Score = attempt.Score,
                                Status = attempt.Status.ToString(),
                                TimeTaken = attempt.TimeTaken
                            }).ToList()
                        });



                    }
                }
                // The live version is added first, so it always sits at index 0 of the result.
                result.Add(new KnowledgeAssessmentDetailWithVerisionResponse
                {
                    Version = assessment.Version,
                    KnowledgeAssessmentDetailResponse = mappedItem
                });
                // Archived rows are matched to the live assessment through SourceAssessmentId,
                // with the same owner and type filters. Descending Version order keeps the entries
                // after the live one ordered newest to oldest.
                var ListVar = await _context.AssessmentHistories
                       .Include(q => q.AssessmentSetting)
                       .Include(q => q.UserAssessments)
                        .ThenInclude(q => q.User)
                       .Include(q => q.DepartmentAssessments)
                        .ThenInclude(q => q.Department)
                        .Include(q => q.TeamAssessments)
                        .ThenInclude(q => q.Team)
                       .Where(q => q.UserId == parentId && q.SourceAssessmentId == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                       .OrderByDescending(x => x.Version)
                       .ToListAsync();
                // An empty history list leaves the result holding only the live version.
                if (ListVar != null && ListVar.Any())
                {
                    foreach (var item in ListVar)
                    {
                        var historyAssessment = item;

                        if (historyAssessment != null)
                        {
                             // Assigning a new mapping to mappedItem leaves the object already
                             // added to result untouched, so each version has its own detail
                             // response.
                             mappedItem = _mapper.Map<KnowledgeAssessmentDetailResponse>(historyAssessment);

                            foreach (var assignee in mappedItem.Assignees)
                            {

                                // History assignment rows are keyed by the history row's id, not
                                // by the source assessment id, so each archived version reports
                                // only its own attempts.
                                var assigned = await _context.AssignedAssessmentHistories
                                    .Where(q => q.AssessmentHistoryId == historyAssessment.Id && q.UserId == assignee.Id)
                                    .Include(x => x.AssignedAssessmentAttempts)
                                    .ThenInclude(x => x.AssessmentResults)
                                    .FirstOrDefaultAsync();

                                if (assigned != null)
                                {
                                    mappedItem.AssigneeDetails.Add(new KnowledgeAssessmentUserDetailResponse
                                    {
                                        Name = assignee.Name,

                                        TotalAttempts = assigned.AssignedAssessmentAttempts.Count,
                                        TotalScore = assigned.AssignedAssessmentAttempts.Sum(x => x.Score),
                                        Status = assigned.AssignedAssessmentAttempts.Any(x => x.Status == AssessmentStatusEnum.Pass) ? "Pass" : "Fail",
                                        TotalTimeTaken =
                              TimeTakenExtension.SumAndFormatTimeTaken(
                              assigned.AssignedAssessmentAttempts.Select(x => x.TimeTaken))
                                        ,
                                        Attempts = assigned.AssignedAssessmentAttempts
                                       .OrderBy(x => x.Attempt)
                                        .Select(attempt => new KnowledgeAssessmentUserAttemptResponse
                                        {
                                            Id = attempt.Id,
                                            Attempt = attempt.Attempt,
                                            Score = attempt.Score,
                                            Status = attempt.Status.ToString(),
                                            TimeTaken = attempt.TimeTaken
                                        }).ToList()
                                    });


                                }
                            }
                            // Each history entry is tagged with that history row's Version, so a
                            // caller can tell the archived entries apart from the live one at
                            // index 0.
                            result.Add(new KnowledgeAssessmentDetailWithVerisionResponse
                            {
                                Version = historyAssessment.Version,
                                KnowledgeAssessmentDetailResponse = mappedItem
                            });
                        }
                    }
                }
                // Success is returned even when no assignee has an assigned record; in that case
                // the entries simply have empty assignee details.
                return ApiResult<List<KnowledgeAssessmentDetailWithVerisionResponse>>.ResponseSuccess(result);
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when one exists, which for database
                // errors is usually the more specific text.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
