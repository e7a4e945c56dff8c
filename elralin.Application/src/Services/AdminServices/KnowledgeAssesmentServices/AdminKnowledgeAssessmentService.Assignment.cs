/*
 * Replaces the whole set of user, team, department and location assignments for one assessment
 * owned by the caller's parent account. It then creates an AssignedAssessment record for each
 * newly reached user. The request is validated and the caller's user row and parent id are
 * checked. Old link rows are then marked for deletion and new ones added, and the targets are
 * expanded to user ids through teams, departments and locations. The first SaveChangesAsync writes
 * the deletions and all new rows together. Navigation loads and domain events follow, with a
 * second save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
    {
    //AssignAssessment
        public async Task<ApiResult> AssignAssessmentAsync(AssignAssessmentRequest request)
        {
            // Any exception, including one from either save, becomes a server-error result. It
            // carries the inner exception's message when there is one.
            try
            {
                await request.ValidateAsync();
                // Validation runs before any database access, so an invalid request returns
                // BadRequest with the validator's errors and changes nothing.
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var auth = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                // The signed-in user must still have a row in Users; otherwise the call is refused
                // as unauthorized before the assessment is read.
                if (auth is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                //✅ STEP 1: Get parent ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                //✅ STEP 2: Get Assessment with settings and questions
                var assessment = await _context.Assessments
                    .Where(q => q.Id == request.AssessmentId && q.UserId == parentId)
                    .Include(q => q.AssessmentSetting)
                    .Include(q => q.AssessmentQuestions)
                    .FirstOrDefaultAsync();

                // The query matches only assessments owned by the parent account, so an id from
                // another account gives the same NotFound as an unknown id. Settings and questions
                // are included because they are copied into each AssignedAssessment below.
                if (assessment is null)
                {
                    return ApiResult.ResponseNotFound("No such assessment found against the provided id.");
                }

                // Set assignee type based on request
                if (request.UserIds != null && request.UserIds.Any())
                {
                    // The checks run in a fixed order (users, then teams, departments, locations),
                    // so when several lists are filled the first non-empty one wins. For example,
                    // filling both UserIds and TeamIds gives User. With every list empty,
                    // AssigneeType keeps its previous value.
                    assessment.AssigneeType = TrainingAssigneeTypeEnum.User;
                }
                else if (request.TeamIds != null && request.TeamIds.Any())
                {
                    assessment.AssigneeType = TrainingAssigneeTypeEnum.Team;
                }
                else if (request.DepartmentIds != null && request.DepartmentIds.Any())
                {
                    assessment.AssigneeType = TrainingAssigneeTypeEnum.Department;
                }
                else if (request.LocationIds != null && request.LocationIds.Any())
                {
                    assessment.AssigneeType = TrainingAssigneeTypeEnum.Location;
                }

                // ✅ Remove old assignments
                var oldUserAssessments = _context.UserAssessments.Where(ut => ut.AssessmentId == assessment.Id).ToList();
                // Existing link rows of all four kinds are marked for deletion whichever lists the
                // request fills, so the request replaces the whole set rather than adding to it.
                // RemoveRange only marks them; they are deleted by the first SaveChangesAsync
                // together with the new rows, so a failure before that leaves the old links in
                // place.
                _context.UserAssessments.RemoveRange(oldUserAssessments);

                var oldTeamAssessments = _context.TeamAssessments.Where(tt => tt.AssessmentId == assessment.Id).ToList();
                _context.TeamAssessments.RemoveRange(oldTeamAssessments);

                var oldDeptAssessments = _context.DepartmentAssessments.Where(dt => dt.AssessmentId == assessment.Id).ToList();
                _context.DepartmentAssessments.RemoveRange(oldDeptAssessments);

                var oldLocationAssessments = _context.LocationAssessments.Where(la => la.AssessmentId == assessment.Id).ToList();
                _context.LocationAssessments.RemoveRange(oldLocationAssessments);

                // ✅ Add new assignments
                if (request.UserIds != null && request.UserIds.Any())
                {
                    // Link rows store the ids as given. The expansion to users further down is a
                    // separate step and does not read these rows.
                    foreach (var userId in request.UserIds)
                    {
                        var userAssessment = new UserAssessment
                        {
                            AssessmentId = assessment.Id,
                            UserId = userId
                        };
                        _context.UserAssessments.Add(userAssessment);
                    }
                }

                if (request.TeamIds != null && request.TeamIds.Any())
                {
                    foreach (var teamId in request.TeamIds)
                    {
                        var teamAssessment = new TeamAssessment
                        {
                            AssessmentId = assessment.Id,
                            TeamId = teamId
                        };
                        _context.TeamAssessments.Add(teamAssessment);
                    }
                }

                if (request.DepartmentIds != null && request.DepartmentIds.Any())
                {
                    foreach (var deptId in request.DepartmentIds)
                    {
                        var departmentAssessment = new DepartmentAssessment
                        {
                            AssessmentId = assessment.Id,
                            DepartmentId = deptId
                        };
                        _context.DepartmentAssessments.Add(departmentAssessment);
                    }
                }

                if (request.LocationIds != null && request.LocationIds.Any())
                {
                    foreach (var locationId in request.LocationIds)
                    {
                        var locationAssessment = new LocationAssessment
                        {
                            AssessmentId = assessment.Id,
                            LocationId = locationId
                        };
                        _context.LocationAssessments.Add(locationAssessment);
                    }
                }

                // ✅ Get users for assignment and create AssignedAssessments
                var listOfUsersIds = new List<Guid>();

                if (request.UserIds != null && request.UserIds.Any())
                {
                    // Direct user ids are taken as given. Team, department and location ids below
                    // reach users only when the group belongs to the parent account and is not
                    // soft-deleted; other ids contribute no users.
                    listOfUsersIds.AddRange(request.UserIds);
                }

                if (request.TeamIds != null && request.TeamIds.Any())
                {
                    // Team members come straight from each matching team's TeamUsers.
                    var teamUserIds = await _context.Teams
                        .Include(q => q.TeamUsers)
                        .Where(q => request.TeamIds.Contains(q.Id) && q.UserId == parentId && q.IsDeleted == false)
                        .SelectMany(q => q.TeamUsers.Select(tu => tu.UserId))
                        .Distinct()
                        .ToListAsync();
                    listOfUsersIds.AddRange(teamUserIds);
                }

                if (request.DepartmentIds != null && request.DepartmentIds.Any())
                {
                    // Departments reach users only through their teams, following DepartmentTeams
                    // to Team to TeamUsers, so a member of no team in the department is not
                    // reached. Only the department itself is filtered on owner and IsDeleted.
                    var deptUserIds = await _context.Departments
                        .Where(d => request.DepartmentIds.Contains(d.Id) && d.UserId == parentId && d.IsDeleted == false)
                        .SelectMany(d => d.DepartmentTeams)
                        .Select(dt => dt.Team)
                        .SelectMany(t => t.TeamUsers)
                        .Select(tu => tu.UserId)
                        .Distinct()
                        .ToListAsync();
                    listOfUsersIds.AddRange(deptUserIds);
                }

                if (request.LocationIds != null && request.LocationIds.Any())
                {
                    // This first location query follows departments and their teams down to team
                    // members.
                    var locationUserIds = await _context.Locations
                        .Where(d => request.LocationIds.Contains(d.Id) && d.UserId == parentId && d.IsDeleted == false)
                        .SelectMany(d => d.DepartmentLocations)
                        .Select(dl => dl.Department)
                        .SelectMany(d => d.DepartmentTeams)
                        .Select(dt => dt.Team)
                        .SelectMany(t => t.TeamUsers)
                        .Select(tu => tu.UserId)
                        .Distinct()
                        .ToListAsync();

                    // The second location query adds users linked directly through UserLocations,
                    // including those in no team. Both lists are merged and deduplicated below.
                    var userLocationUserIds = await _context.Locations
                        .Where(d => request.LocationIds.Contains(d.Id) && d.UserId == parentId && d.IsDeleted == false)
                        .SelectMany(d => d.UserLocations)
                        .Select(ul => ul.UserId)
                        .Distinct()
                        .ToListAsync();

                    listOfUsersIds.AddRange(locationUserIds);
                    listOfUsersIds.AddRange(userLocationUserIds);
                }

                // Remove duplicates
                listOfUsersIds = listOfUsersIds.Distinct().ToList();

                // ✅ CREATE AssignedAssessment records for each user
                var assignedAssessments = new List<AssignedAssessment>();
                // Users who already hold an AssignedAssessment for this assessment are skipped, so
                // repeating a call creates no second record and leaves their existing record
                // untouched. Users dropped from the assignment also keep their records, because
                // nothing here removes them. Example: targets resolve to A, B and C, and A already
                // has a record, so only B and C get new ones.
                var alreadyAssignedUserIds = await _context.AssignedAssessments
                    .Where(aa => aa.AssessmentId == assessment.Id)
                    .Select(aa => aa.UserId)
                    .ToListAsync();
                foreach (var userId in listOfUsersIds.Where(u => !alreadyAssignedUserIds.Contains(u)))
                {
                    // Settings are copied at assignment time, so later setting changes do not
                    // reach records already made. A missing setting gives retake off, zero maximum
                    // attempts and zero passing percentage. TotalScore sums the question scores:
                    // questions worth 2, 3 and 5 give 10, and no questions give 0.
                    var assignedAssessment = new AssignedAssessment
                    {
                        AssignedAt = DateTime.UtcNow,
                        AssessmentId = assessment.Id,
                        UserId = userId,
                        // Copy settings from assessment
                        IsRetakeEnabled = assessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                        RetakeDelay = assessment.AssessmentSetting?.RetakeDelay,
                        MaxAttemptCount = assessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                        PassingPercentage = assessment.AssessmentSetting?.PassingPercentage ?? 0,
                        // Calculate total score from questions
                        TotalScore = assessment.AssessmentQuestions?.Sum(q => q.Score) ?? 0,
                        // Initial statuses
                        ProgressStatus = TrainingProgressStatus.NotStarted,
                        AssessmentStatus = AssessmentStatusEnum.NotAttempted
                    };

                    _context.AssignedAssessments.Add(assignedAssessment);
                    // New records are kept in their own list because only they get navigation
                    // loads and an event after the save.
                    assignedAssessments.Add(assignedAssessment);
                }

                //*********** SAVE *******
                await _context.SaveChangesAsync();

                //✅ LOAD navigation properties safely
                foreach (var assignedAssessment in assignedAssessments)
                {
                    // These loads run after the first save, when the record and its foreign keys
                    // are stored. Each reference is loaded by its key in its own query, so n new
                    // users cost 2n queries.
                    await _context.Entry(assignedAssessment).Reference(aa => aa.Assessment).LoadAsync();
                    await _context.Entry(assignedAssessment).Reference(aa => aa.User).LoadAsync();

                    //✅ NOW Assessment and User are loaded → event will work
                    assignedAssessment.AddDomainEvent(new Domain.Entities.UserAggregate.Events.RegisterAccountEvents.AssignedKnowledgeAssessmentEvent(assignedAssessment, userInfo.Id));
                }

                //*********** SAVE DOMAIN EVENTS *******
                await _context.SaveChangesAsync();

                // ✅ Create assignment summary message
                var assignedItems = new List<string>();
                // The summary counts the ids in the request, not the users they reach. For
                // example, two team ids that resolve to fifteen users report "2 team(s)".
                if (request.UserIds != null && request.UserIds.Any())
                    assignedItems.Add($"{request.UserIds.Count} user(s)");
                if (request.TeamIds != null && request.TeamIds.Any())
                    assignedItems.Add($"{request.TeamIds.Count} team(s)");
                if (request.DepartmentIds != null && request.DepartmentIds.Any())
                    assignedItems.Add($"{request.DepartmentIds.Count} department(s)");
                if (request.LocationIds != null && request.LocationIds.Any())
                    assignedItems.Add($"{request.LocationIds.Count} location(s)");

                // With all four lists empty, the old links were removed and nothing was added, so
                // the call works as a clear-all and reports removal instead.
                if (assignedItems.Any())
                {
                    var assignmentSummary = string.Join(", ", assignedItems);
                    return ApiResult.ResponseSuccess($"You have successfully assigned {assignmentSummary} to the knowledge assessment named as '{assessment.Title}'");
                }
                else
                {
                    return ApiResult.ResponseSuccess($"All assignments have been successfully removed from the knowledge assessment named as '{assessment.Title}'");
                }
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
