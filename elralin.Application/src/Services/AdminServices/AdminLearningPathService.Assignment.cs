/*
 * Replaces the users, teams, departments and locations a learning path is assigned to, then gives
 * each user resolved from them the path's assessment and each sequenced training they do not
 * already hold. The single method first validates the request, then checks that the path and any
 * directly named users share the caller's parent id. It deletes the path's existing link rows,
 * writes the new ones and saves them, so a request with no ids clears every assignment. When
 * anything was assigned and the path has sequences, it expands groups into user ids and creates
 * assigned assessments, trainings, certificates and modules per user, saving as it goes. It then
 * notifies the dashboard and returns a summary message.
 */
using AutoMapper;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.UserRequests;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices
{
    public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
    {

        /// <summary>
        /// Returns bad request, unauthorized or not found before any data changes; once the old
        /// link rows are replaced, the outcome is a success message or a server error produced by
        /// the catch block.
        /// </summary>
        public async Task<ApiResult> AssignAsync(AssignLearningPathRequest request)
        {
            // Any exception from the steps below becomes a logged server error instead of
            // propagating to the caller.
            try
            {

                // The request validates itself; IsValid and ValidationResult are only read after
                // this call has filled them.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    // All validation errors are returned together, wrapped in an ErrorList.
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                CurrentUser userInfo = _currentUser.GetCurrentUser();

                // The caller's id must match a row in Users; a session whose user no longer exists
                // is treated as unauthorized.
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Learning paths, teams, departments, locations and settings below are all matched
                // against this parent id, not against the caller's own id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The path must belong to the parent id's user; a path owned by someone else gives
                // the same not-found result as an id that does not exist.
                LearningPath? learningPath = await _context.LearningPaths.Include(x => x.User)
                    .FirstOrDefaultAsync(q => q.Id == request.LearningPathId && q.User != null && q.User.Id == parentId);

                if (learningPath == null)
                {
                    return ApiResult.ResponseNotFound("No such learning path found against the provided id.");
                }

                // Each distinct named user must resolve to the caller's parent id. The first
                // mismatch returns not found before anything is removed or added. Teams,
                // departments and locations are not checked here; instead, the member queries
                // further down only read rows whose UserId equals the parent id.
                if (request.UserIds != null && request.UserIds.Any())
                {
                    foreach (var requestedUserId in request.UserIds.Distinct())
                    {
                        if (await _extractParent.GetParentIdAsync(requestedUserId) != parentId)
                        {
                            return ApiResult.ResponseNotFound("One or more of the provided users were not found in your organization.");
                        }
                    }
                }

                // Sets AssigneeType from the first non-empty list in the order users, teams,
                // departments, locations. For example, a request with team and location ids
                // becomes Team. If every list is empty, the previous AssigneeType is left as it
                // was.
                if (request.UserIds != null && request.UserIds.Any())
                {
                    learningPath.AssigneeType = TrainingAssigneeTypeEnum.User;
                }

                else if (request.TeamIds != null && request.TeamIds.Any())
                {
                    learningPath.AssigneeType = TrainingAssigneeTypeEnum.Team;
                }

                else if (request.DepartmentIds != null && request.DepartmentIds.Any())
                {
                    learningPath.AssigneeType = TrainingAssigneeTypeEnum.Department;
                }

                else if (request.LocationIds != null && request.LocationIds.Any())
                {
                    learningPath.AssigneeType = TrainingAssigneeTypeEnum.Location;
                }

                // Every existing link row of each kind is marked for removal, whatever the request
                // contains. The new rows below replace them, and both are written by the same
                // save.
                List<UserLearning> userLearnings = _context.UserLearnings.Where(ut => ut.LearningPathId == learningPath.Id).ToList();
                _context.UserLearnings.RemoveRange(userLearnings);

                List<TeamLearning> teamLearnings = _context.TeamLearnings.Where(tt => tt.LearningPathId == learningPath.Id).ToList();
                _context.TeamLearnings.RemoveRange(teamLearnings);

                List<DepartmentLearning> departmentLearnings = _context.DepartmentLearnings.Where(dt => dt.LearningPathId == learningPath.Id).ToList();
                _context.DepartmentLearnings.RemoveRange(departmentLearnings);

                List<LocationLearning> locationLearnings = _context.LocationLearnings.Where(la => la.LearningPathId == learningPath.Id).ToList();
                _context.LocationLearnings.RemoveRange(locationLearnings);

                // One timestamp is shared by all new UserLearning rows. The other link rows set no
                // CreatedAt here.
                DateTime createdDateTime = DateTime.UtcNow;

                if (request.UserIds != null && request.UserIds.Any())
                {
                    // Iterates the list as given rather than its distinct values, adding one link
                    // row per entry.
                    foreach (var userId in request.UserIds)
                    {
                        var newUserLearning = new UserLearning()
                        {
                            LearningPathId = learningPath.Id,
                            UserId = userId,
                            CreatedAt = createdDateTime
                        };

                        _context.UserLearnings.Add(newUserLearning);
                    }
                }

                if (request.TeamIds != null && request.TeamIds.Any())
                {
                    foreach (var teamId in request.TeamIds)
                    {
                        var newTeamLearning = new TeamLearning()
                        {
                            LearningPathId = learningPath.Id,
                            TeamId = teamId
                        };

                        _context.TeamLearnings.Add(newTeamLearning);
                    }
                }

                if (request.DepartmentIds != null && request.DepartmentIds.Any())
                {
                    foreach (var departmentId in request.DepartmentIds)
                    {
                        var newDepartmentLearning = new DepartmentLearning()
                        {
                            LearningPathId = learningPath.Id,
                            DepartmentId = departmentId,
                        };

                        _context.DepartmentLearnings.Add(newDepartmentLearning);
                    }
                }

                if (request.LocationIds != null && request.LocationIds.Any())
                {
                    foreach (var locationId in request.LocationIds)
                    {
                        var newLocationLearning = new LocationLearning()
                        {
                            LearningPathId = learningPath.Id,
                            LocationId = locationId,
                        };

                        _context.LocationLearnings.Add(newLocationLearning);
                    }
                }

                // Persists the removals, the new link rows and the changed AssigneeType. The steps
                // below read data back from the database, so this must come first.
                await _context.SaveChangesAsync();


                // The per-user work runs only when at least one list is non-empty. A clearing
                // request skips straight to the final save and the "removed" message.
                if ((request.UserIds != null && request.UserIds.Any()) || (request.TeamIds != null && request.TeamIds.Any())
                    || (request.DepartmentIds != null && request.DepartmentIds.Any()) || (request.LocationIds != null && request.LocationIds.Any()))
                {
                    // Loads everything the per-user loop reads in one query, so the loop needs no
                    // lazy loading. This covers the path's own assessment with its setting and
                    // questions, and each sequence's training with its assessment, modules, module
                    // assessments and certificate.
                    var learningPathWithSequences = await _context.LearningPaths
                            .Include(x => x.Assessment)
                            .ThenInclude(x => x.AssessmentSetting)
                            .Include(x => x.Assessment)
                            .ThenInclude(x => x.AssessmentQuestions)
                            .Include(lp => lp.LearningSequences)
                            .ThenInclude(ls => ls.Training)
                            .ThenInclude(t => t.Assessment)
                            .ThenInclude(a => a.AssessmentSetting)
                            .Include(lp => lp.LearningSequences)
                            .ThenInclude(ls => ls.Training)
                            .ThenInclude(t => t.Assessment)
                            .ThenInclude(a => a.AssessmentQuestions)
                            .Include(lp => lp.LearningSequences)
                            .ThenInclude(ls => ls.Training)
                            .ThenInclude(t => t.Modules)
                            .ThenInclude(m => m.ModuleAssessment)
                            .ThenInclude(ma => ma.AssessmentSetting)
                            .Include(lp => lp.LearningSequences)
                            .ThenInclude(ls => ls.Training)
                            .ThenInclude(t => t.TrainingCertificate)
                            .FirstOrDefaultAsync(lp => lp.Id == learningPath.Id);

                    // A path with no sequences gets link rows but no assigned assessments,
                    // trainings or domain events.
                    if (learningPathWithSequences?.LearningSequences != null && learningPathWithSequences.LearningSequences.Any())
                    {
                        // Collects user ids from all four sources. Overlaps, such as a user named
                        // directly and also in a named team, are removed further down.
                        var listOfUsersIds = new List<Guid>();

                        if (request.UserIds != null && request.UserIds.Any())
                        {
                            listOfUsersIds.AddRange(request.UserIds);
                        }

                        if (request.TeamIds != null && request.TeamIds.Any())
                        {
                            // Members of named teams that belong to the parent id and are not
                            // soft-deleted. Team ids outside the organization simply yield no
                            // rows.
                            var listOfTeamUsers = await _context.Teams
                                            .Include(q => q.TeamUsers)
                                            .Where(q => request.TeamIds.Contains(q.Id) && q.UserId == parentId
                                            && q.IsDeleted == false && q.TeamUsers != null).SelectMany(q => q.TeamUsers)
                                            .Select(tu => tu.UserId).Distinct().ToListAsync();
                            listOfUsersIds.AddRange(listOfTeamUsers);
                        }

                        if (request.DepartmentIds != null && request.DepartmentIds.Any())
                        {
                            // Department members are reached by two routes: through the
                            // department's teams (this query) and through direct user-department
                            // links (the next query). The results are merged.
                            var listOfTeamUsersInDept = await _context.Departments
                                                .Include(d => d.DepartmentTeams)
                                                .ThenInclude(dt => dt.Team)
                                                .ThenInclude(t => t.TeamUsers)
                                                .Where(d => request.DepartmentIds.Contains(d.Id) && d.UserId == parentId
                                                && d.IsDeleted == false && d.DepartmentTeams != null)
                                                .SelectMany(d => d.DepartmentTeams).Where(dt => dt.Team != null && dt.Team.TeamUsers != null)
                                                .Select(dt => dt.Team).SelectMany(t => t.TeamUsers).Select(tu => tu.UserId).Distinct().ToListAsync();

                            var listOfUsersInDept = await _context.Departments
                                            .Include(d => d.UserDepartments)
                                            .Where(d => request.DepartmentIds.Contains(d.Id) && d.UserId == parentId
                                            && d.IsDeleted == false && d.UserDepartments != null)
                                            .SelectMany(d => d.UserDepartments).Select(du => du.UserId).Distinct().ToListAsync();

                            listOfUsersIds.AddRange(listOfTeamUsersInDept);
                            listOfUsersIds.AddRange(listOfUsersInDept);
                        }

                        if (request.LocationIds != null && request.LocationIds.Any())
                        {
                            // Walks location to department to team to team user, skipping
                            // soft-deleted departments and teams along the way. Direct
                            // user-location links are added by the next query.
                            var listOfTeamUsersInDeptInLocation = await _context.Locations
                                               .Include(d => d.DepartmentLocations)
                                               .ThenInclude(dl => dl.Department)
                                               .ThenInclude(d => d.DepartmentTeams)
                                               .ThenInclude(dt => dt.Team)
                                               .ThenInclude(t => t.TeamUsers)
                                               .Where(d => request.LocationIds.Contains(d.Id) && d.UserId == parentId
                                               && d.IsDeleted == false && d.DepartmentLocations != null)
                                               .SelectMany(d => d.DepartmentLocations).Select(dl => dl.Department)
                                               .Where(d => d != null && d.IsDeleted == false && d.DepartmentTeams != null)
                                               .SelectMany(d => d.DepartmentTeams).Where(dt => dt.Team != null &&
                                               dt.Team.IsDeleted == false && dt.Team.TeamUsers != null)
                                               .Select(dt => dt.Team).SelectMany(t => t.TeamUsers)
                                               .Select(tu => tu.UserId).Distinct().ToListAsync();

                            var listOfUsersInDeptInLocation = await _context.Locations
                               .Include(d => d.UserLocations)
                               .Where(d => request.LocationIds.Contains(d.Id) && d.UserId == parentId
                               && d.IsDeleted == false && d.UserLocations != null)
                               .SelectMany(d => d.UserLocations).Select(ul => ul.UserId).Distinct().ToListAsync();

                            listOfUsersIds.AddRange(listOfTeamUsersInDeptInLocation);
                            listOfUsersIds.AddRange(listOfUsersInDeptInLocation);
                        }

                        // Removes duplicates across all sources. For example, ids {A, B} from
                        // users plus {B, C} from teams become {A, B, C}.
                        listOfUsersIds = listOfUsersIds.Distinct().ToList();

                        // Only ids that exist in Users produce an AssignLearningPath event. The
                        // sequence loop below still iterates listOfUsersIds itself.
                        var users = await _context.Users.Where(u => listOfUsersIds.Contains(u.Id)).ToListAsync();

                        // ✅ Add AssignLearningPath domain event for every assigned user
                        foreach (var user1 in users)
                        {
                            learningPath.AddDomainEvent(new AssignLearningPath(learningPath, userInfo.Id, user1.Id));
                        }

                        // The watermark comes from the parent id's settings and defaults to an
                        // empty string when no setting row exists. It is copied into each new
                        // assigned training and certificate.
                        var userSetting = await _context.Settings.FirstOrDefaultAsync(q => q.UserId == parentId);

                        string waterMarkText = userSetting?.WaterMarkText ?? "";

                        //Assigning sequences...
                        foreach (var sequence in learningPathWithSequences.LearningSequences.OrderBy(s => s.Index))
                        {
                            if (sequence.Training != null)
                            {
                                var training = sequence.Training;

                                // The training's own assessment is used only when AssessmentId is
                                // set. Otherwise the scoring fields of the new assigned training
                                // below fall back to 0 or null.
                                var trainingAssessmentForTrainings = training.AssessmentId != null ? training.Assessment : null;

                                foreach (var userId in listOfUsersIds)
                                {

                                    // The path-level assessment is checked inside the sequence
                                    // loop, so it is looked up once per sequence for every user.
                                    if (learningPathWithSequences.AssessmentId != null)
                                    {
                                        // Because this lookup goes to the database, the immediate
                                        // save below is what lets the next sequence find the row.
                                        // Without it, each sequence would add another copy for the
                                        // same user.
                                        var assessment = await _context.AssignedAssessments.FirstOrDefaultAsync(aa => aa.AssessmentId == learningPathWithSequences.AssessmentId && aa.UserId == userId);

                                        if (assessment == null)
                                        {
                                            var learningPathAssessment = learningPathWithSequences.Assessment;

                                            // TotalScore is the sum of the question scores. For
                                            // example, questions worth 5, 5 and 10 give 20. A
                                            // missing setting gives no retake, 0 attempts and 0
                                            // passing percentage.
                                            var assignedAssessment = new AssignedAssessment()
                                            {
                                                AssignedAt = DateTime.UtcNow,
                                                AssessmentId = learningPathAssessment.Id,
                                                IsRetakeEnabled = learningPathAssessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                                                RetakeDelay = learningPathAssessment.AssessmentSetting?.RetakeDelay,
                                                MaxAttemptCount = learningPathAssessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                                                TotalScore = learningPathAssessment.AssessmentQuestions?.Sum(q => q.Score) ?? 0,
                                                PassingPercentage = learningPathAssessment.AssessmentSetting?.PassingPercentage ?? 0,
                                                UserId = userId,
                                                ProgressStatus = TrainingProgressStatus.NotStarted,
                                                AssessmentStatus = AssessmentStatusEnum.NotAttempted
                                            };

                                            _context.AssignedAssessments.Add(assignedAssessment);

                                            await _context.SaveChangesAsync();
                                        }
                                    }

                                    // Reads every live assignment of this training for this user,
                                    // newest first. Newest is judged by UpdatedAt, or by CreatedAt
                                    // when UpdatedAt is null.
                                    var recentAssignedTrainings = await _context.AssignedTrainings.Include(q => q.Training).Include(q => q.AssignedModules)
                                    .ThenInclude(am => am.AssignedAssessments)
                                    .Where(at => at.TrainingId == training.Id && at.AssignedToId == userId && at.IsDeleted == false)
                                    .OrderByDescending(at => at.UpdatedAt ?? at.CreatedAt)
                                    .ToListAsync();

                                    var recentAssignedTraining = recentAssignedTrainings.FirstOrDefault();

                                    // When several live copies exist, only the newest is kept. For
                                    // example, three rows leave the first one live and mark the
                                    // other two deleted with a fresh UpdatedAt, saved at once.
                                    if (recentAssignedTrainings.Count > 1)
                                    {
                                        foreach (var at in recentAssignedTrainings.Skip(1).ToList())
                                        {
                                            at.IsDeleted = true;
                                            at.UpdatedAt = DateTime.UtcNow;
                                        }

                                        await _context.SaveChangesAsync();

                                        recentAssignedTraining = recentAssignedTrainings.FirstOrDefault();
                                    }

                                    // A user who already holds a live assignment of this training
                                    // gets nothing new and no AssignedTrainingToUser event. Only
                                    // users without one reach the creation code below.
                                    if (recentAssignedTraining == null)
                                    {
                                        // Records the training's current Version. Scoring fields
                                        // come from the training's assessment settings and
                                        // questions, and certificate expiry defaults to enabled
                                        // when the training has no certificate.
                                        var newAssignTraining = new AssignedTraining()
                                        {
                                            AssignedAt = DateTime.UtcNow,
                                            TrainingId = training.Id,
                                            Version = training.Version,
                                            AssignedToId = userId,
                                            PassingPercentage = trainingAssessmentForTrainings?.AssessmentSetting?.PassingPercentage ?? 0,
                                            MaxAttemptCount = trainingAssessmentForTrainings?.AssessmentSetting?.MaxAttemptCount ?? 0,
                                            RetakeDelay = trainingAssessmentForTrainings?.AssessmentSetting?.RetakeDelay,
                                            TotalScore = trainingAssessmentForTrainings?.AssessmentQuestions?.Sum(q => q.Score) ?? 0,
                                            AssignedById = userInfo.Id,
                                            AttestationStatus = AttestationStatusEnum.Pending,
                                            WaterMarkText = waterMarkText,
                                            IsCertExpirationEnabled = training.TrainingCertificate?.IsCertExpirationEnabled ?? true,
                                        };

                                        recentAssignedTraining = newAssignTraining;

                                        _context.AssignedTrainings.Add(recentAssignedTraining);

                                        // The certificate copies the training certificate's text,
                                        // colours, watermark flag and signature. Its UserId is the
                                        // parent id rather than the assignee.
                                        if (training.TrainingCertificate != null)
                                        {
                                            var garroReningCertificate = new AssignedTrainingCertificate()
                                            {
                                                Title = training.TrainingCertificate?.Title,
                                                SubTitle = training.TrainingCertificate?.SubTitle,
                                                Description = training.TrainingCertificate?.Description,
                                                ExpirationInDays = training.TrainingCertificate?.ExpirationInDays ?? 0,
                                                PrimaryColor = training.TrainingCertificate?.PrimaryColor,
                                                SecondaryColor = training.TrainingCertificate?.SecondaryColor,
                                                HasWatermark = training.TrainingCertificate?.HasWatermark ?? false,
                                                WaterMarkText = waterMarkText,
                                                IsCertExpirationEnabled = training.TrainingCertificate?.IsCertExpirationEnabled ?? true,
                                                AssignedTrainingId = recentAssignedTraining.Id,
                                                TrainingCertificateId = training.TrainingCertificate.Id,
                                                SignatureId = training.TrainingCertificate.SignatureId,
                                                UserId = parentId,
                                            };

                                            _context.AssignedTrainingCertificates.Add(garroReningCertificate);
                                        }

                                        // Saves the new assigned training and certificate before
                                        // the module rows that point to the training's Id are
                                        // added.
                                        await _context.SaveChangesAsync();

                                        if (training.Modules != null)
                                        {
                                            foreach (var module in training.Modules)
                                            {
                                                // One assigned module is created per training
                                                // module. Each is saved before its module assessment
                                                // is built, because that assessment stores the
                                                // module's Id.
                                                var newAssignModule = new AssignedTrainingModule()
                                                {
                                                    AssignedTrainingId = recentAssignedTraining.Id,
                                                    TrainingModuleId = module.Id,
                                                };

                                                _context.AssignedTrainingModules.Add(newAssignModule);

                                                await _context.SaveChangesAsync();

                                                if (module.ModuleAssessment != null)
                                                {
                                                    // Unlike the path and training assessments,
                                                    // TotalScore here is read from the assessment
                                                    // setting rather than summed from the questions. It
                                                    // is 0 when there is no setting.
                                                    var assignedModuleAssessment = new AssignedAssessment()
                                                    {
                                                        AssignedAt = DateTime.UtcNow,
                                                        AssessmentStatus = AssessmentStatusEnum.NotAttempted,
                                                        ProgressStatus = TrainingProgressStatus.NotStarted,
                                                        AssessmentId = module.ModuleAssessment.Id,
                                                        AssignedTrainingModuleId = newAssignModule.Id,
                                                        UserId = userId,
                                                        IsRetakeEnabled = module.ModuleAssessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                                                        RetakeDelay = module.ModuleAssessment.AssessmentSetting?.RetakeDelay,
                                                        MaxAttemptCount = module.ModuleAssessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                                                        TotalScore = module.ModuleAssessment.AssessmentSetting?.TotalScore ?? 0,
                                                        PassingPercentage = module.ModuleAssessment.AssessmentSetting?.PassingPercentage ?? 0
                                                    };

                                                    _context.AssignedAssessments.Add(assignedModuleAssessment);

                                                    await _context.SaveChangesAsync();
                                                }
                                            }
                                        }

                                        // Loads the AssignedTo user onto the new assignment before
                                        // the event is raised, so the event's entity carries the
                                        // assignee.
                                        await _context.Entry(recentAssignedTraining)
                                        .Reference(a => a.AssignedTo).LoadAsync();

                                        recentAssignedTraining.AddDomainEvent(new AssignedTrainingToUser(recentAssignedTraining));
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs once all the loops are done. It saves whatever is still tracked after the
                // last per-user save, including the entities the domain events were added to.
                await _context.SaveChangesAsync();


                // The summary counts raw list lengths, so repeated ids are counted again. For
                // example, two users and one team give "2 user(s), 1 team(s)".
                var assigneeList = new List<string>();

                if (request.UserIds != null && request.UserIds.Any())
                {
                    assigneeList.Add($"{request.UserIds.Count} user(s)");
                }

                if (request.TeamIds != null && request.TeamIds.Any())
                {
                    assigneeList.Add($"{request.TeamIds.Count} team(s)");
                }

                if (request.DepartmentIds != null && request.DepartmentIds.Any())
                {
                    assigneeList.Add($"{request.DepartmentIds.Count} department(s)");
                }

                if (request.LocationIds != null && request.LocationIds.Any())
                {
                    assigneeList.Add($"{request.LocationIds.Count} location(s)");
                }

                // An empty summary means every list was empty, so every link row was removed and
                // nothing was added. The dashboard is notified in both branches.
                if (assigneeList.Any())
                {
                    string assignee = string.Join(", ", assigneeList);

                    await _dashboardRepository.NotifyDashboardUpdateAsync();

                    return ApiResult.ResponseSuccess($"You have successfully assigned {assignee} to the learning path named as '{learningPath.Title}'");
                }
                else
                {
                    await _dashboardRepository.NotifyDashboardUpdateAsync();

                    return ApiResult.ResponseSuccess($"All assignments have been successfully removed from the learning path named as '{learningPath.Title}'");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLearningPathService: {Message}", ex.Message);

                // Returns the inner exception's message when there is one, otherwise the
                // exception's own message.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
