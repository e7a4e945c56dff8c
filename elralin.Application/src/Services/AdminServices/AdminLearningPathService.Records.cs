/*
 * Builds a paged list of per-trainee progress records for one learning path owned by the caller's
 * parent account. It first checks that the current user exists and resolves the parent ID, which
 * scopes which path may be loaded. It then loads the path with its ordered sequences, trainings
 * and assessments. For each distinct user assigned to the path, it derives a status per sequence
 * from that user's latest non-deleted assigned training, rolls these up into an overall status,
 * applies the name and status filters, and finally pages the results in memory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums.User;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.Linq;
using elralin.Infrastructure.Security.CurrentUserExtract;

namespace elralin.Application.Services.AdminServices;

public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
{
    /// <summary>
    /// Returns not found unless the path with this ID belongs to the caller's parent account. Every
    /// matching trainee is built before paging, so the total passed on is the filtered count, not
    /// just one page.
    /// </summary>
    public async Task<ApiResult<PagedResult<LearningPathRecordsResponse>>> GetLearningPathRecordsAsync(Guid id,
        GetLearningPathRecordsRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            // A session whose user ID no longer matches a stored user is answered as unauthorized
            // before any path data is read.
            if (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is null)
            {
                return ApiResult<PagedResult<LearningPathRecordsResponse>>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            // The path is matched against this parent ID rather than the caller's own ID.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The filtered include returns sequences sorted by Index.
            var learningPath = await _context.LearningPaths
                .Include(lp => lp.LearningSequences.OrderBy(ls => ls.Index))
                .ThenInclude(ls => ls.Training)
                .ThenInclude(t => t.Assessment)
                .Where(lp => lp.Id == id && lp.UserId == parentId)
                .FirstOrDefaultAsync();

            if (learningPath is null)
                return ApiResult<PagedResult<LearningPathRecordsResponse>>.ResponseNotFound(
                    "No such learning path found against the id.");

            // Get unique trainee IDs assigned to this learning path via UserLearning
            var assignedUserIds = await _context.UserLearnings
                .Where(ul => ul.LearningPathId == id)
                .Select(ul => ul.UserId)
                .Distinct()
                .ToListAsync();

            // An in-memory list of finished records; paging is applied to it only at the end.
            var recordsQuery = new List<LearningPathRecordsResponse>();

            foreach (var userId in assignedUserIds)
            {
                // One query per assigned user; IDs with no matching user are skipped.
                var user = await _context.Users.Where(u => u.Id == userId).FirstOrDefaultAsync();
                if (user is null) continue;

                // Trim drops the joining space when a name part is empty, so "Ana" + " " + ""
                // becomes "Ana". The search is a case-insensitive substring match on this full
                // name.
                var traineeName = (user.FirstName + " " + user.LastName).Trim();

                if (!string.IsNullOrEmpty(request.SearchQuery) &&
                    !traineeName.Contains(request.SearchQuery, StringComparison.OrdinalIgnoreCase)) continue;

                var sequenceRecords = new List<LearningPathSequenceRecordResponse>();
                var overallStatus = "Not Started";
                var completedCount = 0;
                // Sequences with a null Training still count here, although they add no row below,
                // so such a path cannot reach Completed.
                var totalCount = learningPath.LearningSequences?.Count ?? 0;

                if (learningPath.LearningSequences != null)
                {
                    foreach (var sequence in learningPath.LearningSequences.OrderBy(s => s.Index))
                    {
                        var training = sequence.Training;
                        if (training == null) continue;

                        // Find assigned training for this user
                        var assignedTraining = await _context.AssignedTrainings
                            .Include(at => at.AssignedModules)
                            .ThenInclude(am => am.AssignedAssessments)
                            .Where(at => at.TrainingId == training.Id && at.AssignedToId == userId && !at.IsDeleted)
                            .OrderByDescending(at => at.CreatedAt)
                            .FirstOrDefaultAsync();

                        // Progress status is checked before TrainingStatus. A Completed training
                        // shows "Passed" and counts toward completion even if a fail was recorded.
                        // Fail only shows when progress is neither Completed nor InProgress. Any
                        // other case stays "Not Started".
                        var status = "Not Started";
                        string? assessmentTitle = null;

                        if (assignedTraining != null)
                        {
                            if (assignedTraining.ProgressStatus == TrainingProgressStatus.Completed)
                            {
                                status = "Passed";
                                completedCount++;
                            }
                            else if (assignedTraining.ProgressStatus == TrainingProgressStatus.InProgress)
                            {
                                status = "In Progress";
                            }
                            else if (assignedTraining.TrainingStatus == AssessmentStatusEnum.Fail)
                            {
                                status = "Failed";
                            }

                            // The assessment title is shown only when an assessment under the
                            // assigned modules matches the training's AssessmentId; otherwise the
                            // row shows "-".
                            if (training.Assessment != null)
                            {
                                var assessedAssessment = assignedTraining.AssignedModules?
                                    .SelectMany(am => am.AssignedAssessments)
                                    .FirstOrDefault(aa => aa.AssessmentId == training.AssessmentId);

                                if (assessedAssessment != null)
                                {
                                    assessmentTitle = training.Assessment.Title;
                                }
                            }
                        }

                        // Index is zero-based, so the first sequence is displayed as 1.
                        sequenceRecords.Add(new LearningPathSequenceRecordResponse
                        {
                            Sequence = sequence.Index + 1,
                            Category = _metadataFactory.GetMetadata(sequence.Category).DisplayName,
                            TrainingName = training.Title,
                            FinalAssessment = assessmentTitle ?? "-",
                            Status = status
                        });
                    }
                }

                // Example with 3 sequences: 3 passed gives "Completed" and 1 passed gives "In
                // Progress". With 0 passed, the result stays "Not Started" even when some rows are
                // in progress or failed.
                if (completedCount == totalCount && totalCount > 0) overallStatus = "Completed";
                else if (completedCount > 0) overallStatus = "In Progress";

                if (!string.IsNullOrEmpty(request.FilterByStatus))
                {
                    // Spaces and case are ignored, so a filter of "inprogress" matches "In
                    // Progress".
                    var normalizedFilter = request.FilterByStatus.Replace(" ", "");
                    if (!overallStatus.Replace(" ", "").Equals(normalizedFilter, StringComparison.OrdinalIgnoreCase)) 
                        continue;
                }

                recordsQuery.Add(new LearningPathRecordsResponse
                {
                    UserId = userId,
                    TraineeName = traineeName,
                    Status = overallStatus,
                    SequenceRecords = sequenceRecords
                });
            }

            // Example: PageNumber 2 with PageSize 10 skips 10 records and takes the next 10.
            return ApiResult<PagedResult<LearningPathRecordsResponse>>.ResponseSuccess(
                new PagedResult<LearningPathRecordsResponse>(
                    recordsQuery
                        .Skip((request.PageNumber - 1) * request.PageSize)
                        .Take(request.PageSize)
                        .ToList(),
                    recordsQuery.Count,
                    request.PageNumber,
                    request.PageSize));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminLearningPathService: {Message}", e.Message);
            // The inner exception's message is preferred when there is one.
            return ApiResult<PagedResult<LearningPathRecordsResponse>>.ResponseServerError(e.InnerException?.Message ??
                e.Message);
        }
    }
}
