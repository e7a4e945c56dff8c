/*
 * Replaces the full set of assignees for one training or similar item, then brings each person's
 * assignment records in line with that new set. AssignTrainingAsync validates the request, scopes
 * everything to the caller's organization root id from _extractParent, rewrites the user, team,
 * department and location link rows, and expands teams, departments and locations into one
 * distinct list of user ids. Active assignments for users no longer in that list are soft-deleted,
 * and duplicates are trimmed. Users without an assignment get a new one with certificate, module
 * and assessment copies. For "v1.0" trainings, the assignment tree is also mirrored into the
 * history tables.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System.Linq;
using System.Threading;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    /// <summary>
    /// The category picks the metadata used for the wording of user-facing messages, and it filters
    /// the history mirror. Any exception is logged and turned into a server-error result;
    /// SaveChangesAsync is called several times along the way, so work saved before a failure is
    /// not undone here.
    /// </summary>
    public async Task<ApiResult> AssignTrainingAsync(AssignTrainingRequest request, TrainingCategoryEnum type)
    {
        // The type name is resolved before the try block, so every message below, including the
        // not-found text, names the right kind of item.
        var typeName = _metadataFactory.GetMetadata(type).TypeName;

        try
        {
            // Validation runs first, so an invalid request returns BadRequest before any query or
            // change touches the database.
            await request.ValidateAsync();

            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var userInfo = _currentUser.GetCurrentUser();

            // The session id is checked against the Users table, because a token for a user who no
            // longer exists must not be able to change assignments.
            var currentUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (currentUser == null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // parentId is the organization root that every later check and query is scoped to,
            // including the user check, the team, department and location expansion, and the
            // watermark settings lookup.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Loads the training with the settings and questions of its own assessment, the
            // settings of each module's assessment, and its certificate, because new assignments
            // copy all of these values.
            var training = await _context.Trainings.Where(q => q.Id == request.TrainingId).Include(q => q.Assessment).ThenInclude(q => q.AssessmentSetting).Include(q => q.Assessment).ThenInclude(q => q.AssessmentQuestions)
                                .Include(q => q.Modules).ThenInclude(q => q.ModuleAssessment).ThenInclude(q => q.AssessmentSetting).Include(x => x.TrainingCertificate).FirstOrDefaultAsync();
            if (training == null) return ApiResult.ResponseNotFound($"No such {typeName} found on the server!");

            // Only directly named users are checked for membership here; teams, departments and
            // locations are scoped later by q.UserId == parentId in the expansion queries.
            if (request.UserIds != null && request.UserIds.Any())
            {
                // Distinct avoids resolving the same user's parent twice. The first user whose
                // root differs from the caller's stops the whole call with NotFound before any
                // change is staged.
                foreach (var requestedUserId in request.UserIds.Distinct())
                {
                    if (await _extractParent.GetParentIdAsync(requestedUserId) != parentId)
                    {
                        return ApiResult.ResponseNotFound("One or more of the provided users were not found in your organization.");
                    }
                }
            }

            // Picks a single assignee type by priority: users, then teams, then departments, then
            // locations. For example, a request with two teams and one department becomes Team. If
            // every list is null or empty, AssigneeType is left as it was.
            if (request.UserIds != null && request.UserIds.Any())
                training.AssigneeType = TrainingAssigneeTypeEnum.User;
            else if (request.TeamIds != null && request.TeamIds.Any())
                training.AssigneeType = TrainingAssigneeTypeEnum.Team;
            else if (request.DepartmentIds != null && request.DepartmentIds.Any())
                training.AssigneeType = TrainingAssigneeTypeEnum.Department;
            else if (request.LocationIds != null && request.LocationIds.Any())
                training.AssigneeType = TrainingAssigneeTypeEnum.Location;


            // All four link tables are cleared for this training and rebuilt from the request, so
            // the request is a full replacement and not an addition. The removals are only staged
            // here; they reach the database at the next SaveChangesAsync call.
            var existingUserTraining = _context.UserTrainings.Where(ut => ut.TrainingId == training.Id).ToList();
            _context.UserTrainings.RemoveRange(existingUserTraining);

            var existingTeamTraining = _context.TeamTrainings.Where(tt => tt.TrainingId == training.Id).ToList();
            _context.TeamTrainings.RemoveRange(existingTeamTraining);

            var existingDepartmentTraining = _context.DepartmentTrainings.Where(dt => dt.TrainingId == training.Id).ToList();
            _context.DepartmentTrainings.RemoveRange(existingDepartmentTraining);

            var existingLocation = _context.LocationTraining.Where(lt => lt.TrainingId == training.Id).ToList();
            _context.LocationTraining.RemoveRange(existingLocation);


            // Adds one UserTraining per entry as given. Unlike the expansion list further down,
            // these ids are not de-duplicated.
            if (request.UserIds != null && request.UserIds.Any())
            {
                foreach (var userId in request.UserIds)
                {
                    var userTraining = new UserTraining()
                    {
                        TrainingId = training.Id,
                        UserId = userId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.UserTrainings.Add(userTraining);
                }
            }

            // Team, department and location links are written for each requested id, independently
            // of the assignee type picked above, so a mixed request keeps links of every kind.
            if (request.TeamIds != null && request.TeamIds.Any())
            {
                foreach (var teamId in request.TeamIds)
                {
                    var teamTraining = new TeamTraining()
                    {
                        TrainingId = training.Id,
                        TeamId = teamId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.TeamTrainings.Add(teamTraining);
                }
            }

            if (request.DepartmentIds != null && request.DepartmentIds.Any())
            {
                foreach (var departmentId in request.DepartmentIds)
                {
                    var departmentTraining = new DepartmentTraining()
                    {
                        TrainingId = training.Id,
                        DepartmentId = departmentId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.DepartmentTrainings.Add(departmentTraining);
                }
            }

            if (request.LocationIds != null && request.LocationIds.Any())
            {
                foreach (var locationId in request.LocationIds)
                {
                    var locationTraining = new LocationTraining()
                    {
                        TrainingId = training.Id,
                        LocationId = locationId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.LocationTraining.Add(locationTraining);
                }
            }


            // listOfUsersIds collects every person who should end up with an active assignment.
            // Direct users come first, then users reached through teams, departments and
            // locations.
            List<Guid> listOfUsersIds = new List<Guid>();

            if (request.UserIds != null && request.UserIds.Any())
                listOfUsersIds.AddRange(request.UserIds);

            if (request.TeamIds != null && request.TeamIds.Any())
            {
                // Team members are resolved only from non-deleted teams owned by the organization
                // root. An id of another organization's team matches nothing and adds no users.
                List<Guid> usersFromTeam = await _context.Teams
                    .Include(q => q.TeamUsers)
                    .Where(q => request.TeamIds.Contains(q.Id) && q.UserId == parentId && q.IsDeleted == false && q.TeamUsers != null)
                    .SelectMany(q => q.TeamUsers.Select(tu => tu.UserId))
                    .Distinct()
                    .ToListAsync();

                listOfUsersIds.AddRange(usersFromTeam);
            }

            if (request.DepartmentIds != null && request.DepartmentIds.Any())
            {
                // Department members come from two paths. The first follows each department's
                // teams down to their members, with deleted departments excluded at the top.
                List<Guid> usersFromDepartment1 = await _context.Departments
                    .Include(q => q.DepartmentTeams)
                    .ThenInclude(dt => dt.Team)
                    .ThenInclude(t => t.TeamUsers)
                    .Where(q => request.DepartmentIds.Contains(q.Id) && q.UserId == parentId && q.IsDeleted == false && q.DepartmentTeams != null)
                    .SelectMany(d => d.DepartmentTeams)
                    .Where(dt => dt.Team != null && dt.Team.TeamUsers != null)
                    .Select(dt => dt.Team)
                    .SelectMany(t => t.TeamUsers)
                    .Select(tu => tu.UserId)
                    .Distinct()
                    .ToListAsync();

                // The second path reads users attached directly to the department. Both results
                // are added and de-duplicated later, so a user reached both ways counts once.
                List<Guid> usersFromDepartment2 = await _context.Departments
                    .Include(q => q.UserDepartments)
                    .Where(q => request.DepartmentIds.Contains(q.Id) && q.UserId == parentId && q.IsDeleted == false && q.UserDepartments != null)
                    .SelectMany(d => d.UserDepartments)
                    .Select(du => du.UserId)
                    .Distinct()
                    .ToListAsync();

                listOfUsersIds.AddRange(usersFromDepartment1);
                listOfUsersIds.AddRange(usersFromDepartment2);
            }

            if (request.LocationIds != null && request.LocationIds.Any())
            {
                // Location members via departments: deleted locations, deleted departments and
                // deleted teams are all skipped along the chain location, department, team, user.
                List<Guid> usersFromLoction1 = await _context.Locations
                    .Include(q => q.DepartmentLocations)
                    .ThenInclude(dl => dl.Department)
                    .ThenInclude(d => d.DepartmentTeams)
                    .ThenInclude(dt => dt.Team)
                    .ThenInclude(t => t.TeamUsers)
                    .Where(q => request.LocationIds.Contains(q.Id) && q.UserId == parentId && q.IsDeleted == false && q.DepartmentLocations != null)
                    .SelectMany(d => d.DepartmentLocations)
                    .Select(dl => dl.Department)
                    .Where(d => d != null && d.IsDeleted == false && d.DepartmentTeams != null)
                    .SelectMany(d => d.DepartmentTeams)
                    .Select(dt => dt.Team)
                    .Where(t => t != null && t.IsDeleted == false && t.TeamUsers != null)
                    .SelectMany(t => t.TeamUsers)
                    .Select(tu => tu.UserId)
                    .Distinct()
                    .ToListAsync();

                // Users attached directly to the location are collected as well, with the same
                // organization and IsDeleted filters on the location.
                List<Guid> usersFromLoction2 = await _context.Locations
                    .Include(q => q.UserLocations)
                    .Where(q => request.LocationIds.Contains(q.Id) && q.UserId == parentId && q.IsDeleted == false && q.UserLocations != null)
                    .SelectMany(d => d.UserLocations)
                    .Select(ul => ul.UserId)
                    .Distinct()
                    .ToListAsync();

                listOfUsersIds.AddRange(usersFromLoction1);
                listOfUsersIds.AddRange(usersFromLoction2);

            }

            // Final de-duplication: a user named directly and also reached through a team appears
            // once, so at most one assignment is made for them.
            listOfUsersIds = listOfUsersIds.Distinct().ToList();

            // Lists the distinct users who currently hold an active assignment for this training,
            // before any is added or removed.
            var assignedTrainings = await _context.AssignedTrainings
                .Where(at => at.TrainingId == training.Id && at.IsDeleted == false)
                .Select(at => at.AssignedToId)
                .Distinct()
                .ToListAsync();

            // Anyone holding an active assignment who is missing from the new list loses it. For
            // example, current holders {A, B, C} with a new list {B, D} gives {A, C} to remove. An
            // empty request therefore removes every holder.
            var usersToRemoveAssignedTraining = assignedTrainings.Where(a => !listOfUsersIds.Contains(a)).ToList();

            if (usersToRemoveAssignedTraining.Any())
            {
                var assignedTrainingsToRemove = await _context.AssignedTrainings.Where(at => at.TrainingId == training.Id && usersToRemoveAssignedTraining.Contains(at.AssignedToId) && at.IsDeleted == false).ToListAsync();

                if (assignedTrainingsToRemove.Any())
                {
                    foreach (var assignedTraining in assignedTrainingsToRemove)
                    {
                        // Removal is a soft delete: IsDeleted is set and UpdatedAt is stamped, so
                        // the rows and their progress stay in the table.
                        assignedTraining.IsDeleted = true;
                        assignedTraining.UpdatedAt = DateTime.UtcNow;
                    }

                    // This save also persists the link-table removals and additions staged above,
                    // because they share the same context.
                    await _context.SaveChangesAsync(CancellationToken.None);
                }
            }

            // Loads every active assignment of this training for the users who remain, so more
            // than one row per user can be spotted.
            var hasDuplicatesOrExtras = await _context.AssignedTrainings
                .Where(at => at.TrainingId == training.Id && listOfUsersIds.Contains(at.AssignedToId) && at.IsDeleted == false)
                .ToListAsync();

            // Groups rows by training and user and keeps the most recent by UpdatedAt, falling
            // back to CreatedAt when UpdatedAt is null. For example, three rows for one user
            // stamped 09:00, 10:00 and 11:00 keep 11:00, and the other two are marked deleted.
            var duplicates = hasDuplicatesOrExtras
                .GroupBy(at => new { at.TrainingId, at.AssignedToId })
                .Where(g => g.Count() > 1)
                .SelectMany(g => g.OrderByDescending(x => x.UpdatedAt ?? x.CreatedAt).Skip(1))
                .ToList();

            if (duplicates.Any())
            {
                foreach (var duplicate in duplicates)
                {
                    duplicate.IsDeleted = true;
                    duplicate.UpdatedAt = DateTime.UtcNow;
                }

                await _context.SaveChangesAsync(CancellationToken.None);
            }

            // The training-level assessment is used only when AssessmentId is set. Otherwise the
            // assessment fields on new assignments fall back to 0 or null.
            var assessment = training.AssessmentId != null ? training.Assessment : null;

            // The watermark comes from the organization root's settings row. It is an empty string
            // when no row exists, and it is copied onto both the assignment and its certificate.
            var watermarkTextSetting = await _context.Settings.FirstOrDefaultAsync(q => q.UserId == parentId);
            string watermarkText = watermarkTextSetting?.WaterMarkText ?? "";

            // Each remaining user either keeps their existing assignment untouched, which
            // preserves their progress, or gets a new one built from the training's current state.
            foreach (var userId in listOfUsersIds)
            {
                // Re-queries per user, ordered newest first, so a duplicate made since the earlier
                // cleanup is still caught and the newest row is kept.
                var existingAssignedTrainings = await _context.AssignedTrainings
                    .Include(at => at.Training)
                    .Include(at => at.AssignedModules).ThenInclude(am => am.AssignedAssessments)
                    .Where(at => at.TrainingId == training.Id && at.AssignedToId == userId && at.IsDeleted == false)
                    .OrderByDescending(at => at.UpdatedAt ?? at.CreatedAt)
                    .ToListAsync();

                AssignedTraining? assignedTraining = existingAssignedTrainings.FirstOrDefault();

                // With more than one active row, every row after the first, which is the newest,
                // is soft-deleted and saved. The first row stays as this user's assignment.
                if (existingAssignedTrainings.Count > 1)
                {
                    var extraDuplicates = existingAssignedTrainings.Skip(1).ToList();

                    foreach (var extraDuplicate in extraDuplicates)
                    {
                        extraDuplicate.IsDeleted = true;
                        extraDuplicate.UpdatedAt = DateTime.UtcNow;
                    }

                    await _context.SaveChangesAsync(CancellationToken.None);

                    assignedTraining = existingAssignedTrainings.FirstOrDefault();
                }

                // A new assignment is created only when the user has no active one, so calling
                // this method again with the same list adds nothing.
                if (assignedTraining == null)
                {
                    assignedTraining = new AssignedTraining()
                    {
                        AssignedAt = DateTime.UtcNow,
                        TrainingId = training.Id,
                        Version = training.Version,
                        AssignedToId = userId,
                        PassingPercentage = assessment?.AssessmentSetting?.PassingPercentage ?? 0,
                        MaxAttemptCount = assessment?.AssessmentSetting?.MaxAttemptCount ?? 0,
                        RetakeDelay = assessment?.AssessmentSetting?.RetakeDelay,
                        TotalScore = assessment?.AssessmentQuestions?.Sum(q => q.Score) ?? 0,
                        AssignedById = currentUser.Id,
                        AttestationStatus = AttestationStatusEnum.Pending,
                        WaterMarkText = watermarkText,
                        IsCertExpirationEnabled = training.TrainingCertificate?.IsCertExpirationEnabled ?? true
                    };
                    _context.AssignedTrainings.Add(assignedTraining);

                    // The certificate's display fields are copied, so the copy tied to this
                    // assignment keeps its values even if the training's certificate is edited
                    // afterwards.
                    if (training.TrainingCertificate != null)
                    {
                        AssignedTrainingCertificate assignedTrainingCertificate = new AssignedTrainingCertificate()
                        {
                            Title = training.TrainingCertificate?.Title,
                            SubTitle = training.TrainingCertificate?.SubTitle,
                            Description = training.TrainingCertificate?.Description,
                            ExpirationInDays = training.TrainingCertificate?.ExpirationInDays ?? 0,
                            PrimaryColor = training.TrainingCertificate?.PrimaryColor,
                            SecondaryColor = training.TrainingCertificate?.SecondaryColor,
                            HasWatermark = training.TrainingCertificate?.HasWatermark ?? false,
                            WaterMarkText = watermarkText,
                            IsCertExpirationEnabled = training.TrainingCertificate?.IsCertExpirationEnabled ?? true,

                            AssignedTrainingId = assignedTraining.Id,
                            TrainingCertificateId = training.TrainingCertificate.Id,
                            SignatureId = training.TrainingCertificate.SignatureId,
                            UserId = parentId
                        };
                        _context.AssignedTrainingCertificates.Add(assignedTrainingCertificate);
                    }

                    if (training.Modules != null)
                    {

                        // Each training module gets an assigned-module row linked to this
                        // assignment through assignedTraining.Id.
                        foreach (var trainingModule in training.Modules)
                        {
                            var assignedModule = new AssignedTrainingModule
                            {
                                AssignedTrainingId = assignedTraining.Id,
                                TrainingModuleId = trainingModule.Id,
                            };
                            _context.AssignedTrainingModules.Add(assignedModule);

                            // A module with an assessment also gets an AssignedAssessment for this
                            // user, starting as NotAttempted and Pending. Unlike the training
                            // level, TotalScore here comes from the module assessment's setting
                            // and not from a sum of questions.
                            if (trainingModule.ModuleAssessment != null)
                            {
                                var assignedAssessment = new AssignedAssessment
                                {
                                    AssignedAt = DateTime.UtcNow,
                                    AssessmentStatus = AssessmentStatusEnum.NotAttempted,
                                    ProgressStatus = TrainingProgressStatus.Pending,
                                    AssessmentId = trainingModule.ModuleAssessment.Id,
                                    AssignedTrainingModuleId = assignedModule.Id,
                                    UserId = userId,

                                    IsRetakeEnabled = trainingModule.ModuleAssessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                                    RetakeDelay = trainingModule.ModuleAssessment.AssessmentSetting?.RetakeDelay,
                                    MaxAttemptCount = trainingModule.ModuleAssessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                                    TotalScore = trainingModule.ModuleAssessment.AssessmentSetting?.TotalScore ?? 0,
                                    PassingPercentage = trainingModule.ModuleAssessment.AssessmentSetting?.PassingPercentage ?? 0
                                };
                                _context.AssignedAssessments.Add(assignedAssessment);
                                await _context.SaveChangesAsync(CancellationToken.None);
                            }
                        }
                    }

                    // Saves the new assignment and its children before the related user is loaded.
                    await _context.SaveChangesAsync(CancellationToken.None);

                    // AssignedTo is loaded before the event is created, so the
                    // AssignedTrainingToUser event has the assignee's record available.
                    await _context.Entry(assignedTraining).Reference(a => a.AssignedTo).LoadAsync();
                    assignedTraining.AddDomainEvent(new AssignedTrainingToUser(assignedTraining));
                }
            }

            // The history mirror runs only when the training's version string is exactly "v1.0";
            // any other version skips this whole block.
            if (training.Version == "v1.0")
            {
                // The "v1.0" training history snapshot for this training supplies the history
                // module and assessment ids that each mirrored row points to. If no snapshot
                // exists, nothing is mirrored.
                var trainingHistory = await _context.TrainingHistories.AsNoTracking().Include(x => x.Modules).ThenInclude(x => x.ModuleAssessment).FirstOrDefaultAsync(x => x.SourceTrainingId == training.Id && x.Version == "v1.0");

                // Loads every assignment of this training whose training category matches the
                // requested type, without an IsDeleted filter, together with modules, assessments,
                // attempts and the assignee. AsNoTracking keeps these read copies apart from the
                // tracked rows changed above.
                var assignedTrainingHistories = await _context.AssignedTrainings.AsNoTracking()
                    .Where(x => x.TrainingId == training.Id && (int)x.Training.Category == (int)type)
                    .Include(x => x.Training)
                    .Include(x => x.AssignedModules).ThenInclude(x => x.AssignedAssessments).ThenInclude(x => x.AssignedAssessmentAttempts)
                    .Include(x => x.AssignedModules).ThenInclude(x => x.AssignedAssessments).ThenInclude(x => x.Assessment)
                    .Include(x => x.AssignedModules).ThenInclude(x => x.TrainingModule)
                    .Include(x => x.AssignedTo)
                    .ToListAsync();

                if (assignedTrainingHistories.Count > 0 && trainingHistory != null)
                {
                    foreach (var assignedTrainingHistory in assignedTrainingHistories)
                    {
                        // Each level below is find-or-create, keyed by its source id and parent
                        // history ids, so running this block again adds no duplicate history rows.
                        var trainingAssignedHistory = await _context.AssignedTrainingHistories.FirstOrDefaultAsync(x => x.SourceAssignedTrainingId == assignedTrainingHistory.Id && x.Version == assignedTrainingHistory.Version && x.AssignedToId == assignedTrainingHistory.AssignedToId);

                        if (trainingAssignedHistory == null)
                        {
                            // The attestation status of the history copy always starts at Pending.
                            // All other progress and score fields are copied from the live
                            // assignment as they stand now.
                            trainingAssignedHistory = new AssignedTrainingHistory()
                            {
                                SourceAssignedTrainingId = assignedTrainingHistory.Id,
                                TrainingHistoryId = trainingHistory.Id,
                                Version = assignedTrainingHistory.Version,
                                AssignedAt = assignedTrainingHistory.AssignedAt,
                                StartedAt = assignedTrainingHistory.StartedAt,
                                CompletedAt = assignedTrainingHistory.CompletedAt,
                                AttestedAt = assignedTrainingHistory.AttestedAt,
                                AttestationStatus = AttestationStatusEnum.Pending,
                                SignaturePath = assignedTrainingHistory.SignaturePath,
                                TimeTaken = assignedTrainingHistory.TimeTaken,
                                PassingPercentage = assignedTrainingHistory.PassingPercentage,
                                MaxAttemptCount = assignedTrainingHistory.MaxAttemptCount,
                                RetakeDelay = assignedTrainingHistory.RetakeDelay,
                                CurrentAttemptCount = assignedTrainingHistory.CurrentAttemptCount,
                                TotalScore = assignedTrainingHistory.TotalScore,
                                ObtainedScore = assignedTrainingHistory.ObtainedScore,
                                ProgressStatus = assignedTrainingHistory.ProgressStatus,
                                ProgressStatusString = assignedTrainingHistory.ProgressStatus.ToString(),
                                TrainingStatus = assignedTrainingHistory.TrainingStatus,
                                AssignedAssessmentStatus = assignedTrainingHistory.AssignedAssessmentStatus,
                                AssignedAssessmentProgressStatus = assignedTrainingHistory.AssignedAssessmentProgressStatus,
                                AssignedAssessmentCompletedAt = assignedTrainingHistory.AssignedAssessmentCompletedAt,
                                AssignedAssessmentStartedAt = assignedTrainingHistory.AssignedAssessmentStartedAt,
                                AssignedAssessmentTimeTaken = assignedTrainingHistory.AssignedAssessmentTimeTaken,
                                AssignedToId = assignedTrainingHistory.AssignedToId,
                                AssignedById = assignedTrainingHistory.AssignedById,
                            };
                            _context.AssignedTrainingHistories.Add(trainingAssignedHistory);
                            // Saved at once, so the new history row can serve as the parent that
                            // the module histories below point to.
                            await _context.SaveChangesAsync(CancellationToken.None);
                        }


                        if (assignedTrainingHistory.AssignedModules != null && assignedTrainingHistory.AssignedModules.Count > 0)
                        {
                            foreach (var assignedModule in assignedTrainingHistory.AssignedModules)
                            {
                                // Matches the module's snapshot entry by SourceModuleId. It is
                                // null when the snapshot has no such module, and the lookup and
                                // the new row below then use a null TrainingModuleHistoryId.
                                var trainingModuleHistoryId = trainingHistory.Modules?.FirstOrDefault(x => x.SourceModuleId == assignedModule.TrainingModuleId)?.Id;

                                var assignedModuleHistory = await _context.AssignedTrainingModuleHistories.FirstOrDefaultAsync(x => x.SourceAssignedTrainingModuleId == assignedModule.Id && x.AssignedTrainingHistoryId == trainingAssignedHistory.Id && x.TrainingModuleHistoryId == trainingModuleHistoryId);
                                if (assignedModuleHistory == null)
                                {
                                    assignedModuleHistory = new AssignedTrainingModuleHistory()
                                    {
                                        SourceAssignedTrainingModuleId = assignedModule.Id,
                                        AssignedTrainingHistoryId = trainingAssignedHistory.Id,
                                        TrainingModuleHistoryId = trainingModuleHistoryId,
                                        TimeTaken = assignedModule.TimeTaken,
                                        StartedAt = assignedModule.StartedAt,
                                        CompletedAt = assignedModule.CompletedAt,
                                        Status = assignedModule.Status,
                                        AssessmentStatus = assignedModule.AssessmentStatus
                                    };
                                    _context.AssignedTrainingModuleHistories.Add(assignedModuleHistory);
                                    await _context.SaveChangesAsync(CancellationToken.None);
                                }

                                if (assignedModule.AssignedAssessments != null && assignedModule.AssignedAssessments.Count > 0)
                                {
                                    foreach (var assignedAssessment in assignedModule.AssignedAssessments)
                                    {
                                        // The assessment history id is taken from the same
                                        // snapshot module's assessment. It is null when that
                                        // module had no assessment in the snapshot.
                                        var assessmentHistoryId = trainingHistory.Modules?.FirstOrDefault(x => x.SourceModuleId == assignedModule.TrainingModuleId)?.ModuleAssessment?.Id;
                                        var assignedAssessmentHistoryId = await _context.AssignedAssessmentHistories.FirstOrDefaultAsync(x => x.SourceAssignedAssessmentId == assignedAssessment.Id && x.AssignedTrainingModuleHistoryId == assignedModuleHistory.Id && x.AssignedTrainingHistoryId == trainingAssignedHistory.Id && x.AssessmentHistoryId == assessmentHistoryId);

                                        if (assignedAssessmentHistoryId == null)
                                        {
                                            assignedAssessmentHistoryId = new AssignedAssessmentHistory()
                                            {
                                                SourceAssignedAssessmentId = assignedAssessment.Id,
                                                AssignedTrainingModuleHistoryId = assignedModuleHistory.Id,
                                                AssignedTrainingHistoryId = trainingAssignedHistory.Id,
                                                AssessmentHistoryId = assessmentHistoryId,
                                                AssignedAt = assignedAssessment.AssignedAt,
                                                StartedAt = assignedAssessment.StartedAt,
                                                CompletedAt = assignedAssessment.CompletedAt,
                                                IsRetakeEnabled = assignedAssessment.IsRetakeEnabled,
                                                RetakeDelay = assignedAssessment.RetakeDelay,
                                                TimeTaken = assignedAssessment.TimeTaken,
                                                PassingPercentage = assignedAssessment.PassingPercentage,
                                                MaxAttemptCount = assignedAssessment.MaxAttemptCount,
                                                CurrentAttemptCount = assignedAssessment.CurrentAttemptCount,
                                                TotalScore = assignedAssessment.TotalScore,
                                                ObtainedScore = assignedAssessment.ObtainedScore,
                                                ProgressStatus = assignedAssessment.ProgressStatus,
                                                AssessmentStatus = assignedAssessment.AssessmentStatus,
                                                UserId = assignedAssessment.UserId
                                            };
                                            _context.AssignedAssessmentHistories.Add(assignedAssessmentHistoryId);
                                            // Saved at once, so the attempt histories below can
                                            // reference this row's Id.
                                            await _context.SaveChangesAsync(CancellationToken.None);
                                        }


                                        if (assignedAssessment.AssignedAssessmentAttempts != null && assignedAssessment.AssignedAssessmentAttempts.Count > 0)
                                        {
                                            foreach (var attempt in assignedAssessment.AssignedAssessmentAttempts)
                                            {
                                                var attemptHistoryId = await _context.AssignedAssessmentAttemptHistories
                                                    .FirstOrDefaultAsync(x => x.SourceAttemptId == attempt.Id && x.AssignedAssessmentHistoryId == assignedAssessmentHistoryId.Id);

                                                // Attempt history rows are only staged inside the
                                                // loop; the save right after the loops persists them
                                                // all at once.
                                                if (attemptHistoryId == null)
                                                {
                                                    attemptHistoryId = new AssignedAssessmentAttemptHistory()
                                                    {
                                                        SourceAttemptId = attempt.Id,
                                                        AssignedAssessmentHistoryId = assignedAssessmentHistoryId.Id,
                                                        Score = attempt.Score,
                                                        Attempt = attempt.Attempt,
                                                        TimeTaken = attempt.TimeTaken,
                                                        Status = attempt.Status
                                                    };
                                                    _context.AssignedAssessmentAttemptHistories.Add(attemptHistoryId);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                await _context.SaveChangesAsync(CancellationToken.None);
            }

            // Persists anything still pending, including the link-table changes when no earlier
            // save in this call took place.
            await _context.SaveChangesAsync(CancellationToken.None);

            // Builds a summary from the raw request counts, not from resolved users. For example,
            // UserIds [a, a, b] with two teams reads "3 user(s), 2 team(s)".
            var listOfUsers = new List<string>();

            if (request.UserIds != null && request.UserIds.Any())
                listOfUsers.Add($"{request.UserIds.Count} user(s)");

            if (request.TeamIds != null && request.TeamIds.Any())
                listOfUsers.Add($"{request.TeamIds.Count} team(s)");

            if (request.DepartmentIds != null && request.DepartmentIds.Any())
                listOfUsers.Add($"{request.DepartmentIds.Count} department(s)");

            if (request.LocationIds != null && request.LocationIds.Any())
                listOfUsers.Add($"{request.LocationIds.Count} location(s)");

            if (listOfUsers.Any())
            {
                var usersAffected = string.Join(", ", listOfUsers);

                // The dashboard is notified in both branches, after the final save.
                await _dashboardRepository.NotifyDashboardUpdateAsync();

                return ApiResult.ResponseSuccess($"You have successfully assigned {usersAffected} to the {typeName} named as '{training.Title}'");
            }
            else
            {
                // No assignee list had entries, so the links were cleared and every active
                // assignment of this training was soft-deleted above.
                await _dashboardRepository.NotifyDashboardUpdateAsync();

                return ApiResult.ResponseSuccess($"All assignments have been successfully removed from the {typeName} named as '{training.Title}'");
            }

        }
        catch (Exception ex)
        {
            _logger.LogError(ex,"AssignTrainingAsync failed for Type {Type}: {Message}",type,ex.Message);
            // The inner exception's message is preferred because it usually holds the database
            // error that a save failure wraps.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
