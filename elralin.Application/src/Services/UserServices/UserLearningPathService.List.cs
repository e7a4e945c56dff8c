/*
 * Lists, one page at a time, the learning paths that the signed-in user can see. A path is visible
 * when it belongs to the user's parent account and is assigned to the user directly, or through
 * one of the user's teams, departments or locations. The user's team, department and location IDs
 * are looked up first, in that order, because each set is built from the one before it. The path
 * query is then narrowed on the server by assignee, by an optional title or description search and
 * by an optional progress-status filter, and paged newest first. The mapped page then gets an
 * assignment time in the user's timezone and format, a progress status for each sequence and an
 * overall status for the path.
 */
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.LearningRequests;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using Microsoft.Extensions.Logging;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Services.UserServices;

public partial class UserLearningPathService : IUserLearningPathService, IAppService
{
    /// <summary>
    /// Returns NotFound when the page is empty and Unauthorized when the session user has no row.
    /// Any exception is logged and turned into a server error. The status filter works on rows in
    /// the database, while the Status set on each response is computed again in memory from the
    /// latest assignment rows, so the two can disagree for the same path.
    /// </summary>
    public async Task<ApiResult<PagedResult<UserLearningPathListResponse>>> GetAllAsync(GetAllLearningPathRequest request)
    {
        // Every step, including the database queries and the mapping, runs inside this try, so a
        // failure anywhere ends in the catch below rather than propagating to the caller.
        try
        {
            // The ID comes from the current user context. The database lookup then confirms that a
            // matching user row still exists before any data is read.
            var userInfo = _currentUser.GetCurrentUser();
            var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();
            // A token whose user ID has no row in Users is treated as having no session, not as a
            // missing resource.
            if (currentUser == null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent ID scopes every later query: teams, departments, locations and learning
            // paths must all have UserId equal to it. A path created under a different parent
            // stays hidden even if it has an assignment row for this user.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            
            // These three values come from the token and may be null. Each one gets its own
            // fallback where the assignment time is formatted further down.
            var userTimeZone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();
            
            // Get all user-related entity IDs upfront
            var teamIds = await _context.Teams
                .Include(q => q.TeamUsers.Where(tu => tu.UserId == userInfo.Id))
                .Where(q => q.UserId == parentId && !q.IsDeleted && q.TeamUsers.Any(tu => tu.UserId == userInfo.Id))
                .Select(q => q.Id)
                .ToListAsync();

            // Depends on teamIds, so it must run after the team query. Only departments that
            // contain at least one of the user's teams are kept. A user in no team gets an empty
            // list here, and so no department-based assignments.
            var departmentIds = await _context.Departments
                .Include(q => q.DepartmentTeams.Where(dt => teamIds.Contains(dt.TeamId)))
                .Where(q => q.UserId == parentId && !q.IsDeleted && 
                            q.DepartmentTeams.Any(dt => teamIds.Contains(dt.TeamId)))
                .Select(q => q.Id)
                .ToListAsync();

            // A location counts if one of the user's departments is linked to it, or if the user
            // is linked to it directly. For example, a user in team T1, where T1 belongs to
            // department D1 and D1 is at location L1, gets L1 even without a UserLocations row of
            // their own.
            var locationIds = await _context.Locations
                .Include(q => q.DepartmentLocations.Where(dl => departmentIds.Contains(dl.DepartmentId)))
                .Include(q => q.UserLocations.Where(ul => ul.UserId == userInfo.Id))
                .Where(q => q.UserId == parentId && !q.IsDeleted && 
                           (q.DepartmentLocations.Any(dl => departmentIds.Contains(dl.DepartmentId)) ||
                            q.UserLocations.Any(ul => ul.UserId == userInfo.Id)))
                .Select(q => q.Id)
                .ToListAsync();

            // ✅ Single query with server-side filtering
            var query = _context.LearningPaths
                .Include(q => q.Assessment)
                .Include(q => q.UserLearnings)
                .Include(q => q.TeamLearnings)
                .Include(q => q.DepartmentLearnings)
                .Include(q => q.LocationLearnings)
                .Include(q => q.CreatedBy)
                .Include(q => q.LearningPathCategories)
                    .ThenInclude(lpc => lpc.Category)
                .Include(q => q.LearningSequences)
                    .ThenInclude(q => q.Training)
                .Where(q => q.UserId == parentId);

            // ✅ Apply assignee filtering in database
            query = query.Where(q =>
                                         (q.AssigneeType == TrainingAssigneeTypeEnum.User && 
                                          q.UserLearnings != null && 
                                          q.UserLearnings.Any(ut => ut.UserId == userInfo.Id)) ||
                                          
                                         (q.AssigneeType == TrainingAssigneeTypeEnum.Team && 
                                          q.TeamLearnings != null && 
                                          q.TeamLearnings.Any(tt => teamIds.Contains(tt.TeamId))) ||
                                          
                                         (q.AssigneeType == TrainingAssigneeTypeEnum.Department && 
                                          q.DepartmentLearnings != null && 
                                          q.DepartmentLearnings.Any(dt => departmentIds.Contains(dt.DepartmentId))) ||
                                          
                                         (q.AssigneeType == TrainingAssigneeTypeEnum.Location && 
                                          q.LocationLearnings != null && 
                                          q.LocationLearnings.Any(la => locationIds.Contains(la.LocationId)))
                                 );

            // ✅ Apply search filtering SERVER-SIDE
            if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetAllLearningPathRequestQueryType.All)
            {
                // Runs only when SearchQuery is non-empty and QueryType is not All. Any other
                // QueryType value falls to the default arm and leaves the query unchanged. The
                // Description branch skips paths whose description is null.
                query = request.QueryType switch
                {
                    GetAllLearningPathRequestQueryType.Title => 
                        query.Where(lp => lp.Title.Contains(request.SearchQuery)),
                        
                    GetAllLearningPathRequestQueryType.Description => 
                        query.Where(lp => lp.Description != null && lp.Description.Contains(request.SearchQuery)),
                        
                    _ => query
                };
            }
            
            // ✅ Apply status filter SERVER-SIDE
            if (request.Status != LearningPathStatusFilterEnum.All)
            {
                // Copied to a local so that the expression trees below capture a plain value
                // rather than reaching through userInfo.
                var userId = userInfo.Id;
                // Categories without attestation are worked out here, as the metadata lookup
                // cannot be translated to SQL.
                var nonAttestationCategories = Enum.GetValues<TrainingCategoryEnum>()
                    .Where(c => !_metadataFactory.GetMetadata(c).SupportsAttestation).ToList();

                // Each arm checks AssignedTrainings and AssignedAssessments rows for this user,
                // leaving out rows marked deleted. Completed needs at least one sequence, a
                // completed assignment for every sequence's training, and, when the path has an
                // assessment, a completed assessment. Its two OR branches together amount to "no
                // assessment, or a completed one". Pending needs no started or completed training
                // and no started or completed assessment, so a path with no sequences and no
                // assessment counts as Pending. InProgress is "not complete, but some training or
                // the assessment started or done". Expired repeats the Completed test and also
                // needs a completed, expired assignment for at least one training in a category
                // without attestation, so an expired path also matches Completed.
                query = request.Status switch
                {
                    LearningPathStatusFilterEnum.Completed => query
                        .Where(lp => (
                            // Completed Without Assessment: All sequences are completed, and assessment is null
                            (
                                lp.LearningSequences != null
                                && lp.LearningSequences.Count > 0
                                && lp.LearningSequences.All(ls =>
                                    _context.AssignedTrainings.Any(at =>
                                        at.TrainingId == ls.TrainingId
                                        && at.AssignedToId == userId
                                        && !at.IsDeleted
                                        && at.ProgressStatus == TrainingProgressStatus.Completed))
                                && !lp.AssessmentId.HasValue
                            )
                            ||
                            // Completed With Assessment: All sequences and assessment are completed
                            (
                                lp.LearningSequences != null
                                && lp.LearningSequences.Count > 0
                                && lp.LearningSequences.All(ls =>
                                    _context.AssignedTrainings.Any(at =>
                                        at.TrainingId == ls.TrainingId
                                        && at.AssignedToId == userId
                                        && !at.IsDeleted
                                        && at.ProgressStatus == TrainingProgressStatus.Completed))
                                // A completed assessment exists for this learning path
                                && lp.AssessmentId != null
                                && _context.AssignedAssessments.Any(aa => 
                                    aa.AssessmentId == lp.AssessmentId.Value
                                    && aa.UserId == userId 
                                    && !aa.IsDeleted 
                                    && aa.ProgressStatus == TrainingProgressStatus.Completed)
                            )
                        )),
                    LearningPathStatusFilterEnum.Pending => query
                        .Where(lp =>
                            (
                                lp.LearningSequences == null
                                || !lp.LearningSequences.Any(ls =>
                                    _context.AssignedTrainings.Any(at =>
                                        at.TrainingId == ls.TrainingId
                                        && at.AssignedToId == userId
                                        && !at.IsDeleted
                                        && (at.ProgressStatus == TrainingProgressStatus.InProgress
                                            || at.ProgressStatus == TrainingProgressStatus.Completed)))
                            )
                            && (
                                !(lp.AssessmentId != null)
                                || !_context.AssignedAssessments.Any(aa =>
                                    aa.AssessmentId == lp.AssessmentId.Value
                                    && aa.UserId == userId
                                    && !aa.IsDeleted
                                    && (aa.ProgressStatus == TrainingProgressStatus.Completed
                                        || aa.ProgressStatus == TrainingProgressStatus.InProgress))
                            )
                        ),
                    LearningPathStatusFilterEnum.InProgress => query
                        .Where(lp =>
                            !(
                                lp.LearningSequences != null
                                && lp.LearningSequences.Count > 0
                                && lp.LearningSequences.All(ls =>
                                    _context.AssignedTrainings.Any(at =>
                                        at.TrainingId == ls.TrainingId
                                        && at.AssignedToId == userId
                                        && !at.IsDeleted
                                        && at.ProgressStatus == TrainingProgressStatus.Completed))
                                && (
                                    !lp.AssessmentId.HasValue
                                    || _context.AssignedAssessments.Any(aa =>
                                        aa.AssessmentId == lp.AssessmentId.Value
                                        && aa.UserId == userId
                                        && !aa.IsDeleted
                                        && aa.ProgressStatus == TrainingProgressStatus.Completed)
                                )
                            )
                            && (
                                (lp.LearningSequences != null
                                    && lp.LearningSequences.Any(ls =>
                                        _context.AssignedTrainings.Any(at =>
                                            at.TrainingId == ls.TrainingId
                                            && at.AssignedToId == userId
                                            && !at.IsDeleted
                                            && (at.ProgressStatus == TrainingProgressStatus.InProgress
                                                || at.ProgressStatus == TrainingProgressStatus.Completed)))
                                )
                                || (
                                    lp.AssessmentId != null
                                    && _context.AssignedAssessments.Any(aa =>
                                        aa.AssessmentId == lp.AssessmentId.Value
                                        && aa.UserId == userId
                                        && !aa.IsDeleted
                                        && (aa.ProgressStatus == TrainingProgressStatus.InProgress
                                            || aa.ProgressStatus == TrainingProgressStatus.Completed))
                                )
                            )
                        ),
                    LearningPathStatusFilterEnum.Expired => query
                        .Where(lp =>
                            lp.LearningSequences != null
                            && lp.LearningSequences.Count > 0
                            && lp.LearningSequences.All(ls =>
                                _context.AssignedTrainings.Any(at =>
                                    at.TrainingId == ls.TrainingId
                                    && at.AssignedToId == userId
                                    && !at.IsDeleted
                                    && at.ProgressStatus == TrainingProgressStatus.Completed))
                            && (
                                !lp.AssessmentId.HasValue
                                || _context.AssignedAssessments.Any(aa =>
                                    aa.AssessmentId == lp.AssessmentId.Value
                                    && aa.UserId == userId
                                    && !aa.IsDeleted
                                    && aa.ProgressStatus == TrainingProgressStatus.Completed)
                            )
                            // Has a completed, expired training whose category does not support attestation
                            && lp.LearningSequences.Any(ls =>
                                nonAttestationCategories.Contains(ls.Training.Category) &&
                                _context.AssignedTrainings.Any(at =>
                                    at.TrainingId == ls.TrainingId
                                    && at.AssignedToId == userId
                                    && !at.IsDeleted
                                    && at.ProgressStatus == TrainingProgressStatus.Completed
                                    && at.IsExpired)
                            )
                        ),
                    _ => query
                };
            }

            // Order by creation date
            var learningPaths = await query
                .OrderByDescending(q => q.CreatedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

            // An empty page, including a page number past the last page, gives NotFound instead of
            // a successful empty result.
            if (learningPaths.Items.Count == 0)
                return ApiResult.ResponseNotFound("No learning paths found on the server!");

            // The loop below pairs entities and responses by position, so it relies on this list
            // having the same count and order as learningPaths.Items.
            var pathResponseMapping = _mapper.Map<List<UserLearningPathListResponse>>(learningPaths.Items);

            // Set the assignment time in the user's timezone and format
            for (var index = 0; index < learningPaths.Items.Count; index++)
            {
                // Entity and response share the same index. The entity is still needed because it
                // holds the assignment rows and creation time that the response timestamps come
                // from.
                var learningPathEntity = learningPaths.Items[index];
                var response = pathResponseMapping[index];
                DateTime? assignedAt = null;

                // A direct user assignment supplies the assignment time. This uses the CreatedAt
                // of the UserLearnings row for this user.
                if (learningPathEntity.UserLearnings != null && learningPathEntity.UserLearnings.Any())
                {
                    var userLearning = learningPathEntity.UserLearnings.FirstOrDefault(ul => ul.UserId == userInfo.Id);
                    if (userLearning != null)
                        assignedAt = userLearning.CreatedAt;
                }

                // For paths reached through a team, department or location, or when no row for
                // this user is found, the path's own creation time is used instead.
                if (!assignedAt.HasValue)
                    assignedAt = learningPathEntity.CreatedAt;

                if (assignedAt.HasValue)
                {
                    // Falls back to America/Los_Angeles when the token carries no timezone.
                    var localTime = _timezoneHelper.ConvertToLocalTime(assignedAt.Value, userTimeZone ?? "America/Los_Angeles");
                    // With the fallbacks, the combined value has a two-digit month and day, a
                    // four-digit year, then a 12-hour time with an AM/PM marker. AssignedAtDate
                    // and AssignedAtTime hold the two halves on their own.
                    response.AssignedAt = localTime.ToString($"{dateFormat ?? "MM/dd/yyyy"} {timeFormat ?? "hh:mm tt"}");
                    response.AssignedAtDate = localTime.ToString(dateFormat ?? "MM/dd/yyyy");
                    response.AssignedAtTime = localTime.ToString(timeFormat ?? "hh:mm tt");
                }
            }

            // A new page object is built so the mapped responses carry the entity page's total
            // count, page number and page size unchanged.
            var pagedResult = new PagedResult<UserLearningPathListResponse>(
                pathResponseMapping,
                learningPaths.TotalCount,
                learningPaths.PageNumber,
                learningPaths.PageSize
            );

            // Get all unique training IDs
            var allTrainingIds = pagedResult.Items
                .SelectMany(lp => lp.Sequences ?? new List<UserLearningSequenceResponse>())
                .Select(s => s.TrainingId)
                .Distinct()
                .ToList();

            // Batch fetch all assigned trainings
            var trainingProgressDict = await _context.AssignedTrainings
                .Where(at => at.AssignedToId == userInfo.Id && allTrainingIds.Contains(at.TrainingId))
                .ToListAsync();

            // Convert to dictionary for fast lookup
            var progressDict = trainingProgressDict
                .GroupBy(at => at.TrainingId)
                .ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.CreatedAt).First());

            // Populate progress status for each learning path's sequences
            foreach (var learningPath in pagedResult.Items)
            {
                // Sequence progress comes from progressDict, built above, which keeps only the
                // most recently created AssignedTraining for each training ID in this page.
                if (learningPath.Sequences != null)
                {
                    foreach (var sequence in learningPath.Sequences)
                    {
                        // When the user has no assignment for a sequence's training at all, that
                        // sequence reports NotStarted.
                        if (progressDict.TryGetValue(sequence.TrainingId, out var assignedTraining))
                        {
                            sequence.ProgressStatus = assignedTraining.ProgressStatus;
                        }
                        else
                        {
                            // NotStarted here means only that no assignment row was found, not
                            // that one exists with that status.
                            sequence.ProgressStatus = TrainingProgressStatus.NotStarted;
                        }
                    }
                }

                // Determine assessment status from the latest assigned assessment
                var assessmentStatus = TrainingProgressStatus.NotStarted;
                // Only paths that have an assessment need a lookup. The others keep NotStarted,
                // which none of the tests below treat as activity.
                if (learningPath.AssessmentId.HasValue)
                {
                    // One query runs per path in the page that has an assessment. The most
                    // recently created assigned assessment for this user decides the status.
                    var assignedAssessment = await _context.AssignedAssessments
                        .Where(x => x.AssessmentId == learningPath.AssessmentId.Value)
                        .Where(x => x.UserId == userInfo.Id)
                        .OrderByDescending(x => x.CreatedAt)
                        .FirstOrDefaultAsync();
                    // No matching row leaves the status at NotStarted.
                    assessmentStatus = assignedAssessment != null
                        ? assignedAssessment.ProgressStatus
                        : TrainingProgressStatus.NotStarted;
                }

                // Determine status based on trainings and assessment completion
                var hasCompletedActivity =
                    (learningPath.Sequences?.Any(q => q.ProgressStatus == TrainingProgressStatus.Completed) ?? false)
                    || (learningPath.AssessmentId.HasValue && assessmentStatus == TrainingProgressStatus.Completed);

                // When the path has an assessment and no assigned assessment row is found, its
                // status defaults to NotStarted. That default does not count as in-progress
                // activity.
                var hasInProgressActivity =
                    (learningPath.Sequences?.Any(q => q.ProgressStatus == TrainingProgressStatus.InProgress) ?? false)
                    || (learningPath.AssessmentId.HasValue && assessmentStatus == TrainingProgressStatus.InProgress);

                // Sequences?.Count > 0 is false when Sequences is null, so a path with no
                // sequences is never complete, even if its assessment is. For example, two
                // completed sequences and an in-progress assessment fail this test. The completed
                // sequences then set hasCompletedActivity, so the path becomes InProgress.
                var isCompleted =
                    learningPath.Sequences?.Count > 0
                    && (learningPath.Sequences?.All(q => q.ProgressStatus == TrainingProgressStatus.Completed) ?? false)
                    && (!learningPath.AssessmentId.HasValue || assessmentStatus == TrainingProgressStatus.Completed);

                // Completion takes precedence over activity. Otherwise, any completed or
                // in-progress training, or an assessment that is completed or in progress, makes
                // the path InProgress. A path with no sequences and no assessment stays
                // NotStarted.
                learningPath.Status = isCompleted
                    ? TrainingProgressStatus.Completed
                    : hasInProgressActivity || hasCompletedActivity
                        ? TrainingProgressStatus.InProgress
                        : TrainingProgressStatus.NotStarted;
            }

            // The page is returned with its sequence statuses, path statuses and formatted times
            // filled in.
            return ApiResult.ResponseSuccess(pagedResult);
        }
        catch (Exception ex)
        {
            // The full exception goes to the log. The caller sees only a message.
            _logger.LogError(ex, "Error in GetAllAsync: {Message}", ex.Message);
            // The inner exception's message is preferred when one exists, since database errors
            // often carry their detail there. Otherwise the outer message is used.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
