/*
 * Records when the signed-in user starts a training module or a training's assigned assessment,
 * and builds analytics counters for that user's assigned trainings. Each method first resolves the
 * current user and confirms the user still exists in Users, then gets a parent id from
 * _extractParent and only looks at teams, departments, locations and trainings owned by that
 * parent. Analytics walks membership outward, from teams to departments to locations, and keeps
 * only assignments whose training is linked to the user or to one of those groups. The start
 * methods look up the training, then the user's assignment, then the module where one applies, set
 * timestamps and statuses, and save once. Any exception is logged and returned as a server error
 * carrying the inner exception's message when there is one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;


namespace elralin.Application.Services.UserServices.TrainingServices;

public partial class UserTrainingService : IUserTrainingService, IAppService
{
    /// <summary>
    /// Builds the id sets the user belongs to, composes one filtered assignment query, and passes
    /// it on without running it.
    /// </summary>
    public async Task<ApiResult<UserTrainingAnalyticsResponse>> GetAnalyticsAsync(
        TrainingCategoryEnum type)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            // A token can outlive its user row, so a missing user is reported as unauthorized
            // rather than not found.
            var userExist = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (userExist is null)
            {
                return ApiResult<UserTrainingAnalyticsResponse>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

             // Every lookup below is limited to entities whose UserId equals this parent id, so
             // data owned by other accounts never matches.
             var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
    
            // The Any filter decides membership; EF Core ignores Include once the query projects
            // to Select(q => q.Id), so the filtered Include does not change the result.
            var teamIds = await _context.Teams
                .Include(q => q.TeamUsers.Where(tu => tu.UserId == userInfo.Id))
                .Where(q => q.UserId == parentId && q.IsDeleted == false)
                .Where(q => q.TeamUsers.Any(tu => tu.UserId == userInfo.Id))
                .Select(q => q.Id)
                .ToListAsync();

            // Departments count when they hold at least one of the user's teams; with no teams,
            // Contains on an empty list matches nothing, so departmentIds and then locationIds
            // both come back empty.
            var departmentIds = await _context.Departments
                .Include(q => q.DepartmentTeams.Where(dt => teamIds.Contains(dt.TeamId)))
                .Where(q => q.UserId == parentId && q.IsDeleted == false)
                .Where(q => q.DepartmentTeams.Any(dt => teamIds.Contains(dt.TeamId)))
                .Select(q => q.Id)
                .ToListAsync();

            // Locations are reached only through departments, so a location counts only when it
            // holds one of the departments found above.
            var locationIds = await _context.Locations
                .Include(q => q.DepartmentLocations.Where(ld => departmentIds.Contains(ld.DepartmentId)))
                .Where(q => q.UserId == parentId && q.IsDeleted == false)
                .Where(q => q.DepartmentLocations.Any(ld => departmentIds.Contains(ld.DepartmentId)))
                .Select(q => q.Id)
                .ToListAsync();
            // The query stays deferred here. An assignment qualifies only when it is for this
            // user, is not deleted, and its training is linked directly to the user or to one of
            // the found teams, departments or locations. For example, a deleted team adds no id,
            // so training linked only to that team is excluded.
            var baseQuery = _context.AssignedTrainings
                .Include(q => q.Training)
                .ThenInclude(q => q.UserTrainings)
                .Include(q => q.Training)
                .ThenInclude(q => q.TeamTrainings)
                .Include(q => q.Training)
                .ThenInclude(q => q.DepartmentTrainings)
                .Include(q => q.Training)
                .ThenInclude(q => q.LocationTrainings)
                .Include(q => q.Training)
                .ThenInclude(q => q.CreatedBy)
                .Where(q => q.AssignedToId == userInfo.Id && q.IsDeleted == false)
                .Where(q =>
                    (q.Training.UserTrainings != null &&
                     q.Training.UserTrainings.Any(ut => ut.UserId == userInfo.Id)) ||
                    (q.Training.TeamTrainings != null && q.Training.TeamTrainings.Any(tt => teamIds.Contains(tt.TeamId))) ||
                    (q.Training.DepartmentTrainings != null && q.Training.DepartmentTrainings.Any(dt => departmentIds.Contains(dt.DepartmentId))) ||
                    (q.Training.LocationTrainings != null && q.Training.LocationTrainings.Any(lt => locationIds.Contains(lt.LocationId))));

            // BuildCategoryCountersAsync receives the unexecuted query and produces the response.
            var response = await BuildCategoryCountersAsync(baseQuery);

            return ApiResult<UserTrainingAnalyticsResponse>.ResponseSuccess(response);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in UserTrainingService: {Message}", e.Message);
            // The inner exception's message is preferred because it usually carries the database
            // error detail.
            return ApiResult<UserTrainingAnalyticsResponse>.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    /// <summary>
    /// Checks run in a fixed order, training then assignment then module, and the first missing one
    /// decides the not-found message.
    /// </summary>
    public async Task<ApiResult> StartModuleTrainingAsync(TrainingCategoryEnum type, PostTrainingStartedRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userExist = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (userExist is null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Matching on UserId as well as Id means a training id from another account returns
            // not found.
            var training = await _context.Trainings
                .Where(q => q.Id == request.TrainingId && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (training is null)
            {
                return ApiResult.ResponseNotFound("No such training found on the server!");
            }
            // Finds this user's assignment of the training; a training that exists but was never
            // assigned to the user stops here.
            var assignedTraining = await _context.AssignedTrainings
                .Where(q => q.TrainingId == training.Id && q.AssignedToId == userInfo.Id)
                .FirstOrDefaultAsync();

            if (assignedTraining is null)
            {
                return ApiResult.ResponseNotFound("No such assigned training found on the server!");
            }
            
            // The module is matched inside this assignment, so the same TrainingModuleId under
            // another user's assignment is never touched.
            var module = await _context.AssignedTrainingModules
                .Where(q => q.TrainingModuleId == request.ModuleId && q.AssignedTrainingId == assignedTraining.Id)
                .FirstOrDefaultAsync();

            if (module is null)
            {
                return ApiResult.ResponseNotFound("No such assigned module found on the server!");
            }

            // Only the module's own StartedAt decides the conflict. Starting a second module still
            // succeeds; it keeps the assignment's first StartedAt and does not reopen a completed
            // assignment.
            if (module.StartedAt.HasValue)
            {
                return ApiResult.ResponseConflict("The training has already been started.");
            }

            assignedTraining.StartedAt ??= _dateTimeService.Now;
            if (assignedTraining.ProgressStatus != TrainingProgressStatus.Completed)
                assignedTraining.ProgressStatus = TrainingProgressStatus.InProgress;
            // Both updates are tracked first and persisted by the single SaveChangesAsync call
            // below, so the assignment and the module change in the same save.
            _context.AssignedTrainings.Update(assignedTraining);
            module.Status = TrainingProgressStatus.InProgress;
            module.StartedAt = DateTime.UtcNow;
            _context.AssignedTrainingModules.Update(module);
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("The training module has been marked as started!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in UserTrainingService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    /// <summary>
    /// Tracks the assessment separately from modules: it reads and writes only the Assessment
    /// fields on the assignment and leaves StartedAt and ProgressStatus unchanged.
    /// </summary>
    public async Task<ApiResult> StartTrainingAssignedAssessmentAsync(TrainingCategoryEnum type,
        PostTrainingAssessmentStartedRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userExist = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (userExist is null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var training = await _context.Trainings
                .Where(q => q.Id == request.TrainingId && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (training is null)
            {
                return ApiResult.ResponseNotFound("No such training found on the server!");
            }
            var assignedTraining = await _context.AssignedTrainings
                .Where(q => q.TrainingId == training.Id && q.AssignedToId == userInfo.Id)
                .FirstOrDefaultAsync();

            if (assignedTraining is null)
            {
                return ApiResult.ResponseNotFound("No such assigned training found on the server!");
            }
            // A second call after the first save returns a conflict, so the first start time is
            // never overwritten.
            if (assignedTraining.AssignedAssessmentStartedAt.HasValue)
            {
                return ApiResult.ResponseConflict("The training has already been started.");
            }

            // Sets the start time and status together, so an assessment marked in progress always
            // has a start time recorded.
            assignedTraining.AssignedAssessmentStartedAt = _dateTimeService.Now;
            assignedTraining.AssignedAssessmentProgressStatus = TrainingProgressStatus.InProgress;
            _context.AssignedTrainings.Update(assignedTraining);
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("The assigned knowledge assessment has been marked as started!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in UserTrainingService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
}
