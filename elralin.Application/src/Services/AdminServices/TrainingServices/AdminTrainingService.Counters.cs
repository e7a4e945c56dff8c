/*
 * Builds the dashboard counters for the signed-in user: the number of assigned trainings not yet
 * started in each category, open standalone assessments, and unfinished learning paths.
 * GetCountersAsync first resolves the user and their parent id. It then finds the teams,
 * departments and locations under that parent, and each id list feeds the filter of the next
 * query. Those lists decide which assigned trainings count. Learning paths are judged in memory
 * against the user's training and assessment assignments, which are loaded in two batch queries.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.Profile;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        public async Task<ApiResult<CountersResponse>> GetCountersAsync()
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(_ => _.Id == userInfo.Id);

            // Returns unauthorized before any other query runs when the session's id matches no
            // user row.
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            // Only teams, departments and locations owned by this parent id are considered below.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Because the query projects to ids with Select, the filtered Include does not shape
            // the result; the Where alone picks teams that are not deleted and have this user as a
            // member.
            var teamIds = await _context.Teams
                .Include(_ => _.TeamUsers.Where(_ => _.UserId == userInfo.Id))
                .Where(q => q.UserId.Equals(parentId) && !q.IsDeleted && q.TeamUsers.Any(_ => _.UserId == userInfo.Id))
                .Select(q => q.Id)
                .ToListAsync();

            // A department qualifies through one of the user's teams or through direct membership;
            // for example, a department linked to team 5 counts when the user is only in team 5.
            var departmentIds = await _context.Departments
                .Include(q => q.DepartmentTeams.Where(dt => teamIds.Contains(dt.TeamId)))
                .Include(d => d.UserDepartments.Where(ud => ud.UserId.Equals(userInfo.Id)))
                .Where(q => q.UserId == parentId && !q.IsDeleted &&
                            (q.DepartmentTeams.Any(dt => teamIds.Contains(dt.TeamId)) ||
                            q.UserDepartments.Any(ud => ud.UserId == userInfo.Id)))
                .Select(q => q.Id)
                .ToListAsync();

            // Locations follow the same rule one level up: they qualify through a qualifying
            // department or through the user's own location link.
            var locationIds = await _context.Locations
                .Include(q => q.DepartmentLocations.Where(ld => departmentIds.Contains(ld.DepartmentId)))
                .Include(q => q.UserLocations.Where(ul => ul.UserId.Equals(userInfo.Id)))
                .Where(q => q.UserId == parentId && !q.IsDeleted &&
                            (q.DepartmentLocations.Any(ld => departmentIds.Contains(ld.DepartmentId)) ||
                            q.UserLocations.Any(ul => ul.UserId == userInfo.Id)))
                .Select(q => q.Id)
                .ToListAsync();

            // Stays an unexecuted query. An assignment counts when it belongs to the user, is not
            // deleted, its training is Published, and the training targets the user directly or
            // through any of the four audience lists.
            var query = _context.AssignedTrainings
                .Include(q => q.Training).ThenInclude(q => q.UserTrainings)
                .Include(q => q.Training).ThenInclude(q => q.TeamTrainings)
                .Include(q => q.Training).ThenInclude(q => q.DepartmentTrainings)
                .Include(q => q.Training).ThenInclude(q => q.LocationTrainings)
                .Include(q => q.Training.CreatedBy)
                .Where(q => (int)q.Training.Status == (int)TrainingStatusEnum.Published && q.AssignedToId == userInfo.Id &&
                            !q.IsDeleted
     &&
                            ((q.Training.UserTrainings != null && q.Training.UserTrainings.Any(ut => ut.UserId == userInfo.Id)) ||
     (q.Training.TeamTrainings != null && q.Training.TeamTrainings.Any(tt => teamIds.Contains(tt.TeamId))) ||
     (q.Training.DepartmentTrainings != null && q.Training.DepartmentTrainings.Any(dt => departmentIds.Contains(dt.DepartmentId))) ||
     (q.Training.LocationTrainings != null && q.Training.LocationTrainings.Any(lt => locationIds.Contains(lt.LocationId))))
                );

            query = query.OrderByDescending(q => q.CreatedAt);

            // Counts standalone assessments assigned to the user that are not yet Completed; both
            // the assignment and the assessment must not be deleted.
            var userAssignedAssessments = await _context.AssignedAssessments.Include(_ => _.Assessment).Where(x =>
                    x.UserId == userInfo.Id && x.IsDeleted == false &&
                    (int)x.Assessment.AssessmentType == (int)AssessmentTypeEnum.OnlyAssessment &&
                    x.Assessment.IsDeleted == false && (int)x.ProgressStatus != (int)TrainingProgressStatus.Completed)
                .CountAsync();

            // Distinct keeps one copy of a path the user is enrolled in more than once, so it is
            // judged and counted only once.
            var learningPathItems = await _context.UserLearnings
                .Include(x => x.LearningPath)
                    .ThenInclude(lp => lp.LearningSequences)
                .Include(x => x.LearningPath)
                    .ThenInclude(lp => lp.Assessment)
                .Where(x => x.UserId == userInfo.Id && x.IsDeleted == false && x.LearningPath != null && x.LearningPath.IsDeleted == false)
                .Select(x => x.LearningPath)
                .Distinct()
                .ToListAsync();

            // Gathers every training id across all paths' sequences, so the user's assignments for
            // them load in one query instead of one per sequence.
            var trainingIds = learningPathItems
                .SelectMany(lp => lp.LearningSequences ?? new List<LearningSequence>())
                .Select(ls => ls.TrainingId)
                .Distinct()
                .ToList();

            var assignedTrainings = await _context.AssignedTrainings
                .Where(at => at.AssignedToId == userInfo.Id && !at.IsDeleted && trainingIds.Contains(at.TrainingId))
                .ToListAsync();

            // When a training has several assignments for the user, the first one returned is
            // kept; no ordering is applied here.
            var assignedTrainingDict = assignedTrainings
                .GroupBy(at => at.TrainingId)
                .ToDictionary(g => g.Key, g => g.First());

            var assessmentIds = learningPathItems
                .Where(lp => lp.AssessmentId.HasValue)
                .Select(lp => lp.AssessmentId.Value)
                .Distinct()
                .ToList();

            var assignedAssessments = await _context.AssignedAssessments
                .Where(aa => aa.UserId == userInfo.Id && !aa.IsDeleted && assessmentIds.Contains(aa.AssessmentId))
                .ToListAsync();

            // The newest assignment per assessment wins. For example, if an older assignment is
            // Completed and a newer one is InProgress, the path uses InProgress.
            var assignedAssessmentDict = assignedAssessments
                .GroupBy(aa => aa.AssessmentId)
                .ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.CreatedAt).First());

            int userLearningPathCount = 0;
            foreach (var item in learningPathItems)
            {
                if (item.IsDeleted)
                    continue;

                // Stays NotStarted when the path's assessment has no assignment for the user, so
                // such a path counts as unfinished.
                var assessmentProgressStatus = TrainingProgressStatus.NotStarted;
                if (item.AssessmentId.HasValue && assignedAssessmentDict.TryGetValue(item.AssessmentId.Value, out var assignedAssessment))
                {
                    assessmentProgressStatus = (TrainingProgressStatus)assignedAssessment.ProgressStatus;
                }

                // A path with no sequences, or a null sequence list, never counts as fully
                // completed. Every sequence needs a matching assignment in Completed status; a
                // missing assignment fails the check.
                bool allSequencesCompleted = item.LearningSequences?.Count > 0 &&
                    (item.LearningSequences?.All(ls =>
                        assignedTrainingDict.TryGetValue(ls.TrainingId, out var at) &&
                        at.ProgressStatus == TrainingProgressStatus.Completed) ?? false);

                // Paths without an assessment treat that part as done and are judged on sequences
                // alone.
                bool assessmentCompleted = !item.AssessmentId.HasValue ||
                    assessmentProgressStatus == TrainingProgressStatus.Completed;

                // A path counts when either part is unfinished; for example, three completed
                // sequences with an InProgress assessment still add one.
                if (!allSequencesCompleted || !assessmentCompleted)
                {
                    userLearningPathCount++;
                }
            }

            // Grouping and counting run in the database, and only NotStarted assignments are
            // counted, so InProgress trainings are left out of every category total.
            var pendingByCategory = await query
                .Where(x => x.ProgressStatus == TrainingProgressStatus.NotStarted)
                .GroupBy(x => x.Training.Category)
                .Select(g => new { Category = g.Key, Count = g.Count() })
                .ToListAsync();

            // A category missing from the grouped rows gets a count of 0, the default from
            // FirstOrDefault on an empty sequence of ints.
            var response = new CountersResponse
            {
                UserCompanyTrainingCount = pendingByCategory
                    .Where(x => x.Category == TrainingCategoryEnum.Company)
                    .Select(x => x.Count)
                    .FirstOrDefault(),
                UserPolicyTrainingCount = pendingByCategory
                    .Where(x => x.Category == TrainingCategoryEnum.Policies)
                    .Select(x => x.Count)
                    .FirstOrDefault(),
                UserProcedureTrainingCount = pendingByCategory
                    .Where(x => x.Category == TrainingCategoryEnum.Procedures)
                    .Select(x => x.Count)
                    .FirstOrDefault(),
                UserCoursesTrainingCount = pendingByCategory
                    .Where(x => x.Category == TrainingCategoryEnum.Courses)
                    .Select(x => x.Count)
                    .FirstOrDefault(),
                UserHippaCoursesTrainingCount = pendingByCategory
                    .Where(x => x.Category == TrainingCategoryEnum.HippaCourses)
                    .Select(x => x.Count)
                    .FirstOrDefault(),
                UserHippaPolicyTrainingCount = pendingByCategory
                    .Where(x => x.Category == TrainingCategoryEnum.HippaPolicies)
                    .Select(x => x.Count)
                    .FirstOrDefault(),
                UserKnowledgeAssessmentCount = userAssignedAssessments,
                UserLearningPathCount = userLearningPathCount
            };

            return ApiResult<CountersResponse>.ResponseSuccess(response);
        }
    }
}
