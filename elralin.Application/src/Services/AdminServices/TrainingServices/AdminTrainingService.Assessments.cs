/*
 * Builds a paged admin report of trainee assessment results for one training and category. The
 * report is split into simple and advanced trainings. Assigned trainings are loaded with their
 * modules, assessments, attempts and trainees. They are paged, filtered to those that have
 * assessments, then turned into per-trainee summaries. Overall, module and attempt scores and
 * statuses are derived in memory. The summaries go into two name-sorted lists, wrapped in a single
 * response item.
 */
using elralin.Application.Services.UserServices.TrainingServices;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using AutoMapper;
using Google.Apis.Storage.v1.Data;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// The id is matched against TrainingId, and type must also equal the training's Category,
        /// compared as integers. A training in another category yields no rows.
        /// </summary>
        public async Task<ApiResult<PagedResult<TrainingAssessmentListResponse>>> GetAssessmentsAsync(GetAllTrainingAssessmentRequest request, Guid id, TrainingCategoryEnum type)
        {
            // A null request fails before any session or database work, because its paging values
            // are read later.
            if (request == null) return ApiResult.ResponseBadRequest("Request cannot be null.");
            // Every failure after this point, including query errors, is logged and returned as a
            // server error instead of being thrown to the caller.
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // A session whose user id is Guid.Empty is treated as logged out.
                if (userInfo?.Id == Guid.Empty) return ApiResult.ResponseUnauthorized("No active user session found. Please log in to continue.");

                // The session id must also match a stored user. A stale token for a deleted user
                // gets an unauthorized result.
                var user = await _context.Users.AsNoTracking()
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user == null) return ApiResult.ResponseUnauthorized("User not found.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // An empty parent id is reported as not found, not as unauthorized.
                if (parentId == Guid.Empty) return ApiResult.ResponseNotFound("Parent ID not found for the user.");

                var metadata = _metadataFactory.GetMetadata(type);
                // Categories whose metadata supports attestation are refused here. Only the
                // remaining categories are reported by this method.
                if (metadata.SupportsAttestation) return ApiResult.ResponseBadRequest("Other than Policies and Procedures type assessments are supported!");

                // Single comprehensive query with efficient filtering
                var assignedTrainingsQuery = _context.AssignedTrainings.AsNoTracking()
                    .Include(x => x.Training)
                    .Include(x => x.AssignedModules).ThenInclude(x => x.AssignedAssessments).ThenInclude(x => x.Assessment)
                    .Include(x => x.AssignedModules).ThenInclude(x => x.AssignedAssessments).ThenInclude(x => x.AssignedAssessmentAttempts)
                    .Include(x => x.AssignedModules).ThenInclude(x => x.TrainingModule)
                    .Include(x => x.AssignedTo)
                    .Where(x => x.TrainingId == id && (int)x.Training.Category == (int)type);

                // Paging is applied to assigned trainings, one row per assignment, before rows
                // without trainees or assessments are skipped. A page can therefore hold fewer
                // summaries than PageSize, and TotalCount counts every matching assignment.
                var paginatedResult = await assignedTrainingsQuery.ToPagedResultAsync(
                    request.PageNumber,
                    request.PageSize);

                // An empty page is returned as not found, not as an empty success.
                if (paginatedResult?.Items == null || !paginatedResult.Items.Any())
                    return ApiResult.ResponseNotFound("No assigned trainings found.");

                // This list only ever receives the single wrapper item added after the loop.
                var assessmentResponses = new List<TrainingAssessmentListResponse>();
                var advanceBookmarks = new List<AdvanceTrainingAssessmentListResponse>();
                var simpleBookmarks = new List<SimpleTrainingAssessmentListResponse>();

                foreach (var item in paginatedResult.Items)
                {
                    // Assignments with no loaded trainee or module collection are left out rather
                    // than failing on the name or sum below.
                    if (item?.AssignedTo == null || item.AssignedModules == null) continue;

                    var modules = item.AssignedModules.ToList();

                    // Calculate module-level TimeTaken
                    foreach (var module in modules.Where(m => m.AssignedAssessments != null && m.AssignedAssessments.Any() && m.StartedAt.HasValue && m.CompletedAt.HasValue))
                    {
                        // The duration is CompletedAt minus StartedAt. For example, a module
                        // started at 10:00 and completed at 10:25 passes a 25-minute span to
                        // FormatTimeTaken. Modules missing either timestamp or having no
                        // assessments keep their existing value.
                        module.TimeTaken = TimeTakenExtension.FormatTimeTaken(module.CompletedAt.Value.Subtract(module.StartedAt.Value));
                    }

                    // A missing Training compares as not Simple, so such rows fall into the
                    // advanced branch.
                    var isSimpleTraining = item.Training?.TrainingType == TrainingTypeSimpleAdvncEnum.Simple;

                    // Limit to assignments with assessments
                    if (modules.All(m => m.AssignedAssessments?.Any() != true)) continue;

                    if (isSimpleTraining)
                    {
                        // Overall status is Pass only when every module has assessments and all of
                        // them pass. A module without assessments makes the All check false.
                        // Otherwise it is Fail when any assessment failed, else "Not Attempted".
                        // For example, module A passed plus module B with no assessments gives
                        // "Not Attempted". Statuses are compared through their ToString names.
                        // Attempts come only from the first module in loaded order, with the
                        // highest attempt number first, and are empty when that module has no
                        // assessments.
                        var assessmentResponse = new SimpleTrainingAssessmentListResponse
                        {
                            TraineeName = $"{item.AssignedTo.FirstName} {item.AssignedTo.LastName}".Trim(),
                            TotalObtainedScore = item.AssignedModules.Sum(am => am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0),
                            TotalScore = modules.Sum(am => am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0),
                            Status = modules.All(am => am.AssignedAssessments != null && am.AssignedAssessments.Any() && am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == AssessmentStatusEnum.Pass.ToString()))
                                ? AssessmentStatusEnum.Pass.ToString()
                                : modules.Any(am => am.AssignedAssessments != null && am.AssignedAssessments.Any(aa => aa.AssessmentStatus.ToString() == AssessmentStatusEnum.Fail.ToString()))
                                ? AssessmentStatusEnum.Fail.ToString()
                                : "Not Attempted",
                            Attempts = modules.FirstOrDefault()?.AssignedAssessments?
                                .SelectMany(aa => aa.AssignedAssessmentAttempts ?? new List<AssignedAssessmentAttempts>())
                                .Select(attempt => new TrainingAssessmentAttemptsResponse
                                {
                                    AssessmentName = attempt.AssignedAssessment?.Assessment?.Title ?? string.Empty,
                                    TotalScore = attempt.AssignedAssessment?.TotalScore ?? 0,
                                    ObtainedScore = attempt.Score,
                                    Status = attempt.Status.ToString(),
                                    TimeTaken = attempt.TimeTaken ?? string.Empty,
                                    AttemptNo = attempt.Attempt
                                })
                                .OrderByDescending(q => q.AttemptNo).ToList()
                                ?? new List<TrainingAssessmentAttemptsResponse>(),
                        };

                        simpleBookmarks.Add(assessmentResponse);
                    }
                    else
                    {
                        // Advanced summaries share the overall score and status rules of the
                        // simple branch, but list each module that has assessments separately. A
                        // module's status is Fail only when all its assessments failed. A mix of
                        // one pass and one fail gives "Not Attempted" for the module, while the
                        // overall status is Fail.
                        advanceBookmarks.Add(new AdvanceTrainingAssessmentListResponse
                        {
                            TraineeName = $"{item.AssignedTo.FirstName} {item.AssignedTo.LastName}".Trim(),
                            TotalObtainedScore = item.AssignedModules.Sum(am => am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0),
                            TotalScore = modules.Sum(am => am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0),
                            Status = modules.All(am => am.AssignedAssessments != null && am.AssignedAssessments.Any() && am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == AssessmentStatusEnum.Pass.ToString()))
                                ? AssessmentStatusEnum.Pass.ToString()
                                : modules.Any(am => am.AssignedAssessments != null && am.AssignedAssessments.Any(aa => aa.AssessmentStatus.ToString() == AssessmentStatusEnum.Fail.ToString()))
                                ? AssessmentStatusEnum.Fail.ToString()
                                : "Not Attempted",
                            Modules = modules.Where(am => am.AssignedAssessments != null && am.AssignedAssessments.Any())
                                .Select(am => new TrainingAssessmentModulesResponse
                                {
                                    ModuleName = am.TrainingModule.Title ?? "",
                                    Status = am.AssignedAssessments != null &&
                                            am.AssignedAssessments.Any() &&
                                            am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == AssessmentStatusEnum.Pass.ToString())
                                            ? AssessmentStatusEnum.Pass.ToString()
                                            : (am.AssignedAssessments != null && am.AssignedAssessments.Any() && am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == AssessmentStatusEnum.Fail.ToString()))
                                                ? AssessmentStatusEnum.Fail.ToString()
                                                : "Not Attempted",

                                    TotalScore = am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0,
                                    ObtainedScore = am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0,
                                    Attempts = am.AssignedAssessments?
                                        .SelectMany(aa => aa.AssignedAssessmentAttempts ?? new List<AssignedAssessmentAttempts>())
                                        .Select(attempt => new TrainingAssessmentAttemptsResponse
                                        {
                                            AssessmentName = attempt.AssignedAssessment?.Assessment?.Title ?? string.Empty,
                                            TotalScore = attempt.AssignedAssessment?.TotalScore ?? 0,
                                            ObtainedScore = attempt.Score,
                                            Status = attempt.Status.ToString(),
                                            TimeTaken = attempt.TimeTaken ?? string.Empty,
                                            AttemptNo = attempt.Attempt
                                        })
                                        .OrderByDescending(q => q.AttemptNo).ToList()
                                        ?? new List<TrainingAssessmentAttemptsResponse>()
                                }).ToList()
                        });
                    }
                }

                // Sorting by trainee name happens within the current page only, not across the
                // whole result set.
                assessmentResponses.Add(new TrainingAssessmentListResponse
                {
                    AdvanceAssessments = advanceBookmarks.OrderBy(x => x.TraineeName).ToList(),
                    SimpleAssessments = simpleBookmarks.OrderBy(x => x.TraineeName).ToList(),
                });

                // The paged result always carries one wrapper item. Its TotalCount is the
                // assignment count from the query, not the number of summaries.
                return ApiResult.ResponseSuccess(new PagedResult<TrainingAssessmentListResponse>(
                    assessmentResponses, paginatedResult.TotalCount, request.PageNumber, request.PageSize));
            }
            catch (Exception err)
            {
                // The training id and category are logged with the exception so failures can be
                // traced to the request that caused them.
                _logger.LogError(err, "GetAssessmentsAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, err.Message);
                // The exception message is passed back to the caller in the server error text.
                return ApiResult.ResponseServerError("An error occurred: " + err.Message);
            }
        }
    }
}
