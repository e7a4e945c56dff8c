/*
 * Builds the detail view of one learning path for the signed-in user. It first gathers the user's
 * teams, departments and locations under the same parent owner and loads the path scoped to that
 * owner. It grants access only through the assignee group that matches the path's AssigneeType. It
 * then builds one row per training in sequence order, plus a trailing row for the path's final
 * assessment, each status taken from the user's latest assignment. The rows are filtered by the
 * request's search, paged, and returned with an overall status and a creation time shown in the
 * user's timezone and formats. Any exception is logged and returned as a server error instead of
 * being thrown.
 */
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.LearningRequests;
using elralin.Application.Responses;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Shared.Result;

#nullable disable
namespace elralin.Application.Services.UserServices
{
  public partial class UserLearningPathService : IUserLearningPathService, IAppService
  {
    public async Task<ApiResult<UserLearningPathDetailResponse>> GetDetailAsync(
      Guid id,
      GetLearningPathDetailRequest request)
    {
      // Every query and mapping below runs inside this try, so a database or mapping exception
      // ends in the catch and produces a server-error result rather than propagating to the
      // caller.
      try
      {
        CurrentUser userInfo = this._currentUser.GetCurrentUser();
        // The session's user id must match an existing user row. A token for an unknown user gets
        // Unauthorized before any other query runs.
        if (await this._context.Users.Where<elralin.Domain.Entities.UserAggregate.User>((Expression<Func<elralin.Domain.Entities.UserAggregate.User, bool>>) (query => query.Id == userInfo.Id)).FirstOrDefaultAsync<elralin.Domain.Entities.UserAggregate.User>(new CancellationToken()) == null)
          return (ApiResult<UserLearningPathDetailResponse>) ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
        // Every later lookup is scoped to this owner id: teams, departments, locations and the
        // learning path must all have UserId equal to parentId. Records belonging to another owner
        // therefore never count toward access.
        Guid parentId = await this._extractParent.GetParentIdAsync(userInfo.Id);
        // Teams of the owner that are not soft-deleted and have this user as a member. An empty
        // list is valid; it makes the team branch of the access check fail and leaves no
        // departments to find.
        List<Guid> teamIds1 = await this._context.Teams.Include<elralin.Domain.Entities.TeamAggregate.Team, IEnumerable<TeamUser>>((Expression<Func<elralin.Domain.Entities.TeamAggregate.Team, IEnumerable<TeamUser>>>) (q => q.TeamUsers.Where<TeamUser>((tu => tu.UserId == userInfo.Id)))).Where<elralin.Domain.Entities.TeamAggregate.Team>((Expression<Func<elralin.Domain.Entities.TeamAggregate.Team, bool>>) (q => q.UserId == parentId && !q.IsDeleted)).Where<elralin.Domain.Entities.TeamAggregate.Team>((Expression<Func<elralin.Domain.Entities.TeamAggregate.Team, bool>>) (q => q.TeamUsers.Any<TeamUser>((tu => tu.UserId == userInfo.Id)))).Select<elralin.Domain.Entities.TeamAggregate.Team, Guid>((Expression<Func<elralin.Domain.Entities.TeamAggregate.Team, Guid>>) (q => q.Id)).ToListAsync<Guid>(new CancellationToken());
        List<Guid> teamIds = teamIds1;
        // Must run after the team query because membership is derived from teamIds: a department
        // counts when any of its DepartmentTeams links one of the user's teams. For example, a
        // user in team T gets department D when D has a DepartmentTeam row for T.
        List<Guid> departmentIds = await this._context.Departments.Include<elralin.Domain.Entities.OrganizationAggregate.Department, IEnumerable<DepartmentTeam>>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Department, IEnumerable<DepartmentTeam>>>) (q => q.DepartmentTeams.Where<DepartmentTeam>((dt => teamIds.Contains(dt.TeamId))))).Where<elralin.Domain.Entities.OrganizationAggregate.Department>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Department, bool>>) (q => q.UserId == parentId && !q.IsDeleted)).Where<elralin.Domain.Entities.OrganizationAggregate.Department>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Department, bool>>) (q => q.DepartmentTeams.Any<DepartmentTeam>((dt => teamIds.Contains(dt.TeamId))))).Select<elralin.Domain.Entities.OrganizationAggregate.Department, Guid>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Department, Guid>>) (q => q.Id)).ToListAsync<Guid>(new CancellationToken());
        // A location is reached either through one of the departments found above or by a direct
        // UserLocations row for this user. With no teams, departmentIds is empty and only direct
        // location links remain.
        List<Guid> locationIds = await this._context.Locations.Include<elralin.Domain.Entities.OrganizationAggregate.Location, IEnumerable<DepartmentLocation>>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Location, IEnumerable<DepartmentLocation>>>) (q => q.DepartmentLocations.Where<DepartmentLocation>((ld => departmentIds.Contains(ld.DepartmentId))))).Include<elralin.Domain.Entities.OrganizationAggregate.Location, IEnumerable<UserLocation>>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Location, IEnumerable<UserLocation>>>) (q => q.UserLocations.Where<UserLocation>((ul => ul.UserId == userInfo.Id)))).Where<elralin.Domain.Entities.OrganizationAggregate.Location>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Location, bool>>) (q => q.UserId == parentId && !q.IsDeleted)).Where<elralin.Domain.Entities.OrganizationAggregate.Location>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Location, bool>>) (q => q.DepartmentLocations.Any<DepartmentLocation>((ld => departmentIds.Contains(ld.DepartmentId))) || q.UserLocations.Any<UserLocation>((ul => ul.UserId == userInfo.Id)))).Select<elralin.Domain.Entities.OrganizationAggregate.Location, Guid>((Expression<Func<elralin.Domain.Entities.OrganizationAggregate.Location, Guid>>) (q => q.Id)).ToListAsync<Guid>(new CancellationToken());
        // The path must match both the requested id and the owner. The loaded assignee collections
        // are what the access check below inspects in memory.
        elralin.Domain.Entities.LearningPathAggregate.LearningPath learningPath = await this._context.LearningPaths.Where<elralin.Domain.Entities.LearningPathAggregate.LearningPath>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, bool>>) (q => q.UserId == parentId && q.Id == id)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<UserLearning>>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<UserLearning>>>) (q => q.UserLearnings)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<TeamLearning>>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<TeamLearning>>>) (q => q.TeamLearnings)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<DepartmentLearning>>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<DepartmentLearning>>>) (q => q.DepartmentLearnings)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<LocationLearning>>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<LocationLearning>>>) (q => q.LocationLearnings)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningPath, Assessment>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, Assessment>>) (q => q.Assessment)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<elralin.Domain.Entities.LearningPathAggregate.LearningSequence>>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningPath, ICollection<elralin.Domain.Entities.LearningPathAggregate.LearningSequence>>>) (q => q.LearningSequences)).ThenInclude<elralin.Domain.Entities.LearningPathAggregate.LearningPath, elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training>>) (q => q.Training)).ThenInclude<elralin.Domain.Entities.LearningPathAggregate.LearningPath, Training, Assessment>((Expression<Func<Training, Assessment>>) (q => q.Assessment)).FirstOrDefaultAsync<elralin.Domain.Entities.LearningPathAggregate.LearningPath>(new CancellationToken());
        // Null here means the id does not exist or belongs to a different owner.
        if (learningPath == null)
          return (ApiResult<UserLearningPathDetailResponse>) ApiResult.ResponseNotFound("No such learning path found against the id.");
        // Only the branch matching the path's AssigneeType is consulted. For example, a path with
        // AssigneeType Team grants access only through TeamLearnings, even if UserLearnings also
        // names this user.
        bool hasAccess = learningPath.AssigneeType == TrainingAssigneeTypeEnum.User && learningPath.UserLearnings != null && learningPath.UserLearnings.Any<UserLearning>((Func<UserLearning, bool>) (ut => ut.UserId == userInfo.Id))
          || learningPath.AssigneeType == TrainingAssigneeTypeEnum.Team && learningPath.TeamLearnings != null && learningPath.TeamLearnings.Any<TeamLearning>((Func<TeamLearning, bool>) (tt => teamIds.Contains(tt.TeamId)))
          || learningPath.AssigneeType == TrainingAssigneeTypeEnum.Department && learningPath.DepartmentLearnings != null && learningPath.DepartmentLearnings.Any<DepartmentLearning>((Func<DepartmentLearning, bool>) (dt => departmentIds.Contains(dt.DepartmentId)))
          || learningPath.AssigneeType == TrainingAssigneeTypeEnum.Location && learningPath.LocationLearnings != null && learningPath.LocationLearnings.Any<LocationLearning>((Func<LocationLearning, bool>) (la => locationIds.Contains(la.LocationId)));
        // A denied user gets the same not-found message as a missing path, so the response does
        // not reveal whether the path exists.
        if (!hasAccess)
          return (ApiResult<UserLearningPathDetailResponse>) ApiResult.ResponseNotFound("No such learning path found against the id.");
        // Sequences are queried again, ordered by Index, with each training's assessment, category
        // links and categories, which the row building needs.
        List<elralin.Domain.Entities.LearningPathAggregate.LearningSequence> learningSequences = await this._context.LearningSequences.Where<elralin.Domain.Entities.LearningPathAggregate.LearningSequence>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, bool>>) (ls => ls.LearningPathId == id)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training>>) (ls => ls.Training)).ThenInclude<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training, Assessment>((Expression<Func<Training, Assessment>>) (t => t.Assessment)).Include<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training>>) (ls => ls.Training)).ThenInclude<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Training, ICollection<TrainingCategory>>((Expression<Func<Training, ICollection<TrainingCategory>>>) (t => t.TrainingCategories)).ThenInclude<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, TrainingCategory, elralin.Domain.Entities.CategoryAggregate.Category>((Expression<Func<TrainingCategory, elralin.Domain.Entities.CategoryAggregate.Category>>) (tc => tc.Category)).OrderBy<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, int>((Expression<Func<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, int>>) (ls => ls.Index)).ToListAsync<elralin.Domain.Entities.LearningPathAggregate.LearningSequence>(new CancellationToken());
        Assessment finalAssessment = (Assessment) null;
        // The final assessment is loaded only when the path references one. If the id matches no
        // row, finalAssessment stays null and the path is treated as having no final assessment.
        if (learningPath.AssessmentId.HasValue)
        {
          Assessment assessment = await this._context.Assessments.Where<Assessment>((Expression<Func<Assessment, bool>>) (a => a.Id == learningPath.AssessmentId.Value)).Include<Assessment, ICollection<KnowledgeAssessmentCategory>>((Expression<Func<Assessment, ICollection<KnowledgeAssessmentCategory>>>) (a => a.KnowledgeAssessmentCategories)).ThenInclude<Assessment, KnowledgeAssessmentCategory, elralin.Domain.Entities.CategoryAggregate.Category>((Expression<Func<KnowledgeAssessmentCategory, elralin.Domain.Entities.CategoryAggregate.Category>>) (kac => kac.Category)).FirstOrDefaultAsync<Assessment>(new CancellationToken());
          finalAssessment = assessment;
        }
        // Each of these three values may be null; defaults are applied when the creation time is
        // converted and formatted.
        string userTimezone = this._jwtToken.ExtractTimezone();
        string userDateFormat = this._jwtToken.ExtractDateFormat();
        string userTimeFormat = this._jwtToken.ExtractTimeFormat();
        // Includes ids from sequences whose Training was not loaded. Those sequences match
        // assignments here but get no row later.
        List<Guid> allTrainingIds = learningSequences.Select<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Guid>((Func<elralin.Domain.Entities.LearningPathAggregate.LearningSequence, Guid>) (ls => ls.TrainingId)).ToList<Guid>();
        // One query fetches this user's assignments for all trainings on the path instead of one
        // query per sequence.
        List<AssignedTraining> list = await this._context.AssignedTrainings.Where<AssignedTraining>((Expression<Func<AssignedTraining, bool>>) (at => at.AssignedToId == userInfo.Id && allTrainingIds.Contains(at.TrainingId))).ToListAsync<AssignedTraining>(new CancellationToken());
        // Grouping is needed because a user can hold several assignments for the same training,
        // and ToDictionary would throw on a duplicate key. Within each group, the assignment with
        // the latest CreatedAt is kept and drives that training's status and action.
        Dictionary<Guid, AssignedTraining> assignedTrainingDict = list.GroupBy<AssignedTraining, Guid>((Func<AssignedTraining, Guid>) (at => at.TrainingId)).ToDictionary<IGrouping<Guid, AssignedTraining>, Guid, AssignedTraining>((Func<IGrouping<Guid, AssignedTraining>, Guid>) (g => g.Key), (Func<IGrouping<Guid, AssignedTraining>, AssignedTraining>) (g => g.OrderByDescending<AssignedTraining, DateTime>((Func<AssignedTraining, DateTime>) (at => at.CreatedAt)).First<AssignedTraining>()));
        AssignedAssessment assignedAssessment = (AssignedAssessment) null;
        // As with trainings, only the newest assigned assessment for this user and assessment is
        // used.
        if (finalAssessment != null)
          assignedAssessment = await this._context.AssignedAssessments.Where<AssignedAssessment>((Expression<Func<AssignedAssessment, bool>>) (aa => aa.AssessmentId == finalAssessment.Id && aa.UserId == userInfo.Id)).OrderByDescending<AssignedAssessment, DateTime>((Expression<Func<AssignedAssessment, DateTime>>) (aa => aa.CreatedAt)).FirstOrDefaultAsync<AssignedAssessment>(new CancellationToken());
        List<UserLearningPathTrainingDetailResponse> trainingDetails = new List<UserLearningPathTrainingDetailResponse>();
        // Rows are added in the Index order of the query, so the list matches the path's sequence
        // order.
        foreach (elralin.Domain.Entities.LearningPathAggregate.LearningSequence sequence in learningSequences)
        {
          Training training = sequence.Training;
          // A sequence whose Training is null produces no row, so the row count can be smaller
          // than the sequence count.
          if (training != null)
          {
            AssignedTraining at;
            AssignedTraining assignment = assignedTrainingDict.TryGetValue(training.Id, out at) ? at : (AssignedTraining) null;
            // A training never assigned to this user still gets a row, with status NotStarted.
            TrainingProgressStatus progressStatus = assignment?.ProgressStatus ?? TrainingProgressStatus.NotStarted;
            ICollection<elralin.Application.Responses.GetCategoryResponse> categories = (ICollection<elralin.Application.Responses.GetCategoryResponse>) null;
            // Categories stays null rather than empty when a training has no category links or all
            // are filtered out. Both the link and the category must be non-deleted to be kept.
            if (training.TrainingCategories != null && training.TrainingCategories.Any<TrainingCategory>())
            {
              List<elralin.Domain.Entities.CategoryAggregate.Category> list1 = training.TrainingCategories.Where<TrainingCategory>((Func<TrainingCategory, bool>) (tc => !tc.IsDeleted && tc.Category != null && !tc.Category.IsDeleted)).Select<TrainingCategory, elralin.Domain.Entities.CategoryAggregate.Category>((Func<TrainingCategory, elralin.Domain.Entities.CategoryAggregate.Category>) (tc => tc.Category)).ToList<elralin.Domain.Entities.CategoryAggregate.Category>();
              if (list1.Any<elralin.Domain.Entities.CategoryAggregate.Category>())
                categories = this._mapper.Map<ICollection<elralin.Application.Responses.GetCategoryResponse>>((object) list1);
            }
            string statusString = this.FormatStatus(progressStatus);
            // The action also receives the assignment, which is null when the training was never
            // assigned to this user.
            string actionString = this.DetermineAction(progressStatus, assignment);
            // Sequence is Index plus one, so Index 0 shows as 1. A null AssessmentId and a false
            // IsFinalAssessment mark this as a training row. HasAssessment tells whether the
            // training itself carries an assessment.
            trainingDetails.Add(new UserLearningPathTrainingDetailResponse()
            {
              Sequence = sequence.Index + 1,
              TrainingId = training.Id,
              AssessmentId = new Guid?(),
              Title = training.Title,
              Category = this._metadataFactory.GetMetadata(training.Category).DisplayName,
              Categories = categories,
              TrainingCategory = training.Category,
              Status = statusString,
              Action = actionString,
              HasAssessment = training.AssessmentId.HasValue,
              IsFinalAssessment = false
            });
          }
        }
        // The final assessment row is appended after all training rows.
        if (finalAssessment != null)
        {
          // Without an assigned assessment the status is NotStarted and AssignedAssessmentId below
          // is null.
          TrainingProgressStatus assessmentStatus = assignedAssessment?.ProgressStatus ?? TrainingProgressStatus.NotStarted;
          string assessmentStatusString = this.FormatStatus(assessmentStatus);
          string assessmentActionString = this.DetermineAssessmentAction(assessmentStatus, assignedAssessment);
          ICollection<elralin.Application.Responses.GetCategoryResponse> assessmentCategories = (ICollection<elralin.Application.Responses.GetCategoryResponse>) null;
          if (finalAssessment.KnowledgeAssessmentCategories != null && finalAssessment.KnowledgeAssessmentCategories.Any<KnowledgeAssessmentCategory>())
          {
            List<elralin.Domain.Entities.CategoryAggregate.Category> list2 = finalAssessment.KnowledgeAssessmentCategories.Where<KnowledgeAssessmentCategory>((Func<KnowledgeAssessmentCategory, bool>) (kac => !kac.IsDeleted && kac.Category != null && !kac.Category.IsDeleted)).Select<KnowledgeAssessmentCategory, elralin.Domain.Entities.CategoryAggregate.Category>((Func<KnowledgeAssessmentCategory, elralin.Domain.Entities.CategoryAggregate.Category>) (kac => kac.Category)).ToList<elralin.Domain.Entities.CategoryAggregate.Category>();
            if (list2.Any<elralin.Domain.Entities.CategoryAggregate.Category>())
              assessmentCategories = this._mapper.Map<ICollection<elralin.Application.Responses.GetCategoryResponse>>((object) list2);
          }
          // Sequence is the row count plus one, so three training rows give 4. The row is marked
          // by TrainingId Guid.Empty, a set AssessmentId and IsFinalAssessment true. The title
          // falls back to "Knowledge Assessment", Category is always that text, and
          // TrainingCategory is a fixed enum value.
          trainingDetails.Add(new UserLearningPathTrainingDetailResponse()
          {
            Sequence = trainingDetails.Count + 1,
            TrainingId = Guid.Empty,
            AssessmentId = new Guid?(finalAssessment.Id),
            AssignedAssessmentId = assignedAssessment?.Id,
            Title = finalAssessment.Title ?? "Knowledge Assessment",
            Category = "Knowledge Assessment",
            Categories = assessmentCategories,
            TrainingCategory = TrainingCategoryEnum.HippaCourses,
            Status = assessmentStatusString,
            Action = assessmentActionString,
            HasAssessment = false,
            IsFinalAssessment = true
          });
        }
        // AsQueryable wraps the in-memory list, so the filtering, counting and paging below run in
        // memory, not in the database.
        IQueryable<UserLearningPathTrainingDetailResponse> query = trainingDetails.AsQueryable<UserLearningPathTrainingDetailResponse>();
        // A filter applies only when search text is present and the type is not All. Any other
        // type value falls through the switch and leaves the rows unfiltered.
        if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetLearningPathDetailQueryType.All)
        {
          GetLearningPathDetailQueryType queryType = request.QueryType;
          switch (queryType)
          {
            case GetLearningPathDetailQueryType.TrainingName:
              // Title and Category use plain string.Contains, an ordinal case-sensitive match, so
              // "safety" does not find "Safety".
              query = query.Where<UserLearningPathTrainingDetailResponse>((Expression<Func<UserLearningPathTrainingDetailResponse, bool>>) (item => item.Title.Contains(request.SearchQuery)));
              break;
            case GetLearningPathDetailQueryType.Category:
              query = query.Where<UserLearningPathTrainingDetailResponse>((Expression<Func<UserLearningPathTrainingDetailResponse, bool>>) (item => item.Category.Contains(request.SearchQuery)));
              break;
            // Status is matched ignoring case, so search text in any casing finds a status.
            case GetLearningPathDetailQueryType.Status:
              query = query.Where<UserLearningPathTrainingDetailResponse>((Expression<Func<UserLearningPathTrainingDetailResponse, bool>>) (item => item.Status.Contains(request.SearchQuery, StringComparison.OrdinalIgnoreCase)));
              break;
          }
        }
        int totalCount = query.Count<UserLearningPathTrainingDetailResponse>();
        // Paging is one-based: page 1 with size 10 returns rows 1 to 10 and page 3 returns rows
        // 21 to 30. Ordering by Sequence before Skip
        // and Take keeps the final assessment as the last row of the last page. The total count is
        // taken after filtering but before paging.
        PagedResult<UserLearningPathTrainingDetailResponse> pagedTrainings = new PagedResult<UserLearningPathTrainingDetailResponse>(query.OrderBy<UserLearningPathTrainingDetailResponse, int>((Expression<Func<UserLearningPathTrainingDetailResponse, int>>) (item => item.Sequence)).Skip<UserLearningPathTrainingDetailResponse>((request.PageNumber - 1) * request.PageSize).Take<UserLearningPathTrainingDetailResponse>(request.PageSize).ToList<UserLearningPathTrainingDetailResponse>(), totalCount, request.PageNumber, request.PageSize);
        // The overall status is computed from every row, including the final assessment row,
        // regardless of the search filter or the page requested.
        string overallStatus = this.CalculateOverallStatus(trainingDetails);
        // The stored creation time is converted to the user's timezone, or to America/Los_Angeles
        // when the token carries none.
        DateTime localCreatedAt = this._timezoneHelper.ConvertToLocalTime(learningPath.CreatedAt, userTimezone ?? "America/Los_Angeles");
        // Date and time are joined by a space. With both defaults the pattern is "MM/dd/yyyy hh:mm
        // tt", a 12-hour clock with an AM/PM designator from the current culture.
        string createdAtDateString = localCreatedAt.ToString((userDateFormat ?? "MM/dd/yyyy") + " " + (userTimeFormat ?? "hh:mm tt"));
        // TotalTrainingsCount counts all rows, including the final assessment row, and ignores the
        // search filter. Trainings carries the filtered count instead.
        ApiResult<UserLearningPathDetailResponse> val = ApiResult.ResponseSuccess<UserLearningPathDetailResponse>(new UserLearningPathDetailResponse()
        {
          Id = learningPath.Id,
          Title = learningPath.Title,
          Description = learningPath.Description,
          CreatedAt = createdAtDateString,
          CreatedAtDate = localCreatedAt.ToString(userDateFormat ?? "MM/dd/yyyy"),
          CreatedAtTime = localCreatedAt.ToString(userTimeFormat ?? "hh:mm tt"),
          FinalAssessmentIncluded = finalAssessment != null,
          OverallStatus = overallStatus,
          TotalTrainingsCount = trainingDetails.Count,
          Trainings = pagedTrainings
        });
        return val;
      }
      catch (Exception ex)
      {
        // The whole exception is logged, with its message also passed as a structured property.
        this._logger.LogError(ex, "Error in GetLinkedTrainingsAsync: {Message}", new object[1]
        {
          (object) ex.Message
        });
        // The response carries the inner exception's message when there is one, otherwise the
        // exception's own message.
        return (ApiResult<UserLearningPathDetailResponse>) ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
      }
    }
  }
}
