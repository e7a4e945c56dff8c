/*
 * Creates a user inside the caller's organization and gives them the trainings already linked to
 * the teams, departments and locations they join. CreateUserAsync validates the request, resolves
 * the caller and the organization's parent id, and checks that the role, teams, departments and
 * locations all belong to that parent before anything is written. It then stores the user with an
 * invitation event and a role link, and adds the membership rows. It gathers the trainings of
 * every membership into one list and turns each training not yet assigned to the user into an
 * assigned training with assigned modules and module assessments. The result is the reloaded user
 * mapped to a response, written after a security audit entry.
 */
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Requests.UserRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.ValueObjects;
using elralin.Shared;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;

namespace elralin.Application.Services.AdminServices.RoleAndPermission;

public partial class UserService : IUserService, IAppService
{
    #region Interface Contracts Implementation(s) 

    /// <summary>
    /// Every check that can reject the request runs before the first save, so a rejected request
    /// writes nothing. Every owned record is matched on the parent id, not the caller's own id, so
    /// users created by different admins of one organization share its roles, teams, departments
    /// and locations.
    /// </summary>
    public async Task<ApiResult<UserDetailResponse>> CreateUserAsync(CreateUserRequest request)
    {
        // Any exception thrown below, including one from a save, ends in the catch at the bottom
        // and becomes a server-error result instead of propagating.
        try
        {
            // ValidateAsync fills IsValid and ValidationResult on the request itself, so it must
            // run before either of them is read.
            await request.ValidateAsync();
            // Validation failures are returned together as a bad request, not one at a time.
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            // Fetch current user's Info
            var userInfo = _currentUser.GetCurrentUser();
            // The session's id is checked against the Users table, so a session whose user row is
            // gone gets an unauthorized result.
            var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

            // Info about current user
            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // Retrieve the root parent id against the current user
            // if parent id is null, then the current user is the super root admin and
            // will be used as the root for the whole system
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Fetch parent user's Info
            var parentUser = await _context.Users.Where(query => query.Id == parentId).FirstOrDefaultAsync();

            // The role must belong to the parent organization
            var role = await _context.Roles.Where(query => query.Id == Guid.Parse(request.RoleId) && query.UserId == parentId).FirstOrDefaultAsync();
            // A role that exists but is owned by another parent is treated the same as a missing
            // role.
            if (role is null)
                return ApiResult.ResponseConflict($"No role found against the provided role id '{request.RoleId}'");

            // Make sure the Team Ids are valid Guids
            if (request.Teams is not null)
            {
                // Rejects any team id that does not parse or that parses to the all-zero GUID, for
                // example "abc". Departments and locations get no such check here; the count
                // comparisons below catch their bad ids instead.
                if (request.Teams.Any(t => !Guid.TryParse(t.TeamId, out var guid) || guid == Guid.Empty))
                    return ApiResult.ResponseBadRequest("One or more provided team ID(s) are not valid GUIDs.");
            }

            // Unique against emails
            var isUserExist = await _context.Users.Where(u => u.Email.Address == request.Email && u.ParentId == parentId && !u.IsDeleted).FirstOrDefaultAsync();
            // Uniqueness is scoped to one organization and ignores soft-deleted users. The same
            // address may exist under another parent, and a deleted user does not block its reuse.
            if (isUserExist is not null)
                return ApiResult.ResponseConflict($"The user with email address '{request.Email}' already exists in your organization.");

            if (request.Teams is not null)
            {
                // Team ids were already proven to parse, so this filter drops nothing for teams.
                // The same pattern below for departments and locations does drop unparsable ids.
                var teamGuids = request.Teams.Select(t => Guid.TryParse(t.TeamId, out var id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToList();
                // Only teams owned by the parent are returned, so a team from another organization
                // counts as missing.
                var teamsCount = await _context.Teams.Where(t => teamGuids.Contains(t.Id) && t.UserId == parentId).ToListAsync();
                // Compares the rows found with the ids sent. Two rows found for three ids fails,
                // and so does sending the same valid id twice, because the query returns that row
                // only once.
                if (teamsCount.Count != request.Teams.Count)
                    return ApiResult.ResponseBadRequest("One or more provided team ID(s) are invalid, Please provide a valid team id inorder to create a new user.");
            }

            if (request.Departments is not null)
            {
                // An unparsable department id becomes Guid.Empty and is dropped. The list is then
                // shorter than the request, and the count check rejects it.
                var deptGuids = request.Departments.Select(t => Guid.TryParse(t.DepartmentId, out var id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToList();
                var deptCount = await _context.Departments.Where(t => deptGuids.Contains(t.Id) && t.UserId == parentId).ToListAsync();
                // Three ids sent with one of them malformed gives at most two rows against a count
                // of three, so the request is rejected.
                if (deptCount.Count != request.Departments.Count)
                    return ApiResult.ResponseBadRequest("One or more provided department ID(s) are invalid, Please provide a valid department id inorder to create a new user.");
            }

            if (request.Locations is not null)
            {
                // Same as departments: malformed location ids are dropped here so that the count
                // check below fails for them.
                var locGuids = request.Locations.Select(t => Guid.TryParse(t.LocationId, out var id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToList();
                var locCount = await _context.Locations.Where(t => locGuids.Contains(t.Id) && t.UserId == parentId).ToListAsync();
                // A location owned by another parent, a malformed id, or a repeated id each leave
                // fewer rows than ids and reject the request.
                if (locCount.Count != request.Locations.Count)
                    return ApiResult.ResponseBadRequest("One or more provided location ID(s) are invalid, Please provide a valid location id inorder to create a new user.");
            }

            // The new user is placed under the same parent as the caller, which later membership
            // and training lookups rely on.
            var newUser = new User
            {
                FirstName = request.FirstName,
                Email = new Email(request.Email),
                ParentId = parentId
            };

            // Blank or whitespace-only optional values are left unset rather than stored as empty
            // text.
            if (!string.IsNullOrWhiteSpace(request.LastName))
                newUser.LastName = request.LastName;

            if (!string.IsNullOrWhiteSpace(request.Designation))
                newUser.Designation = request.Designation;

            // The phone is stored only when both the country code and the number are present;
            // either one alone is discarded.
            if (!string.IsNullOrWhiteSpace(request.CountryCode) && !string.IsNullOrWhiteSpace(request.PhoneNumber))
            {
                newUser.CountryCode = request.CountryCode;
                newUser.PhoneNumber = request.PhoneNumber;
            }

            if (!string.IsNullOrWhiteSpace(request.Designation))
                newUser.Designation = request.Designation;

            // Two-Factor Authentication check
            if (parentUser != null && parentUser.Is2FaEnabled)
                newUser.Is2FaEnabled = true;

            // Generate verification token, this will allow me to skip email verification step (through confirmation link) if the admin has created this user,
            // because the admin will decide whether or not the newly created user could be a valid user.
            var verificationToken = _tokenGenerator.GenerateVerificationToken(newUser, TokenTypeEnum.Invitation);

            // add domain event
            newUser.AddDomainEvent(new UserInvited(newUser, verificationToken));

            // The role link takes newUser.Id from the in-memory entity, and the same save below
            // writes both rows.
            _context.Users.Add(newUser);
            _context.UserRoles.Add(new UserRole
            {
                UserId = newUser.Id,
                RoleId = Guid.Parse(request.RoleId)
            });

            // This first save stores the user, its role link and the raised UserInvited event. It
            // happens before any membership or training rows are added.
            await _context.SaveChangesAsync();

            // Trainings from teams, departments and locations are pooled here, so one training can
            // appear several times. The assignment loop below handles that through its
            // existing-assignment lookup.
            var listOfIngestedTrainings = new List<Training>();

            // An empty team list is treated like a missing one and skips all team work.
            if (request.Teams is not null && request.Teams.Count > 0)
            {
                // Assign team(s) to this new user.
                foreach (var team in request.Teams)
                {
                    // Links the user to each requested team; these rows are written by the save
                    // after the training loop.
                    _context.TeamUsers.Add(new TeamUser
                    {
                        UserId = newUser.Id,
                        TeamId = Guid.Parse(team.TeamId)
                    });
                }

                // push training versions
                foreach (var team in request.Teams)
                {
                    // This reads the team's existing training links, including modules, module
                    // assessments and their settings, and the training's own assessment with its
                    // settings and questions, so the per-user assignments below can be built
                    // without further queries.
                    var trainings = await _context.TeamTrainings
                        .Where(tt => tt.TeamId == Guid.Parse(team.TeamId))
                        .Include(x => x.Training)
                        .ThenInclude(x => x.Modules)
                        .ThenInclude(m => m.ModuleAssessment)
                        .ThenInclude(ma => ma.AssessmentSetting)
                        .Include(x => x.Training)
                        .ThenInclude(x => x.Assessment)
                        .ThenInclude(a => a.AssessmentSetting)
                        .Include(x => x.Training)
                        .ThenInclude(x => x.Assessment)
                        .ThenInclude(a => a.AssessmentQuestions)
                        .Select(x => x.Training)
                        .Distinct()
                        .ToListAsync();

                    // Each training found for the team yields one more TeamTraining row for that
                    // same team and training, with both timestamps set to the current UTC time.
                    foreach (var t in trainings)
                    {
                        var newTeamTraining = new TeamTraining
                        {
                            TrainingId = t.Id,
                            TeamId = Guid.Parse(team.TeamId),
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow,
                        };
                        _context.TeamTrainings.Add(newTeamTraining);
                    }

                    // The loaded trainings carry their modules, assessments and settings, which
                    // the assignment loop reads without querying again.
                    listOfIngestedTrainings.AddRange(trainings);
                }
                // Only the team branch saves here. Pending department and location rows are
                // written by the saves in the assignment loop or by the final save.
                await _context.SaveChangesAsync();
            }

            // As with teams, an empty department list skips membership and training work entirely.
            if (request.Departments is not null && request.Departments.Count > 0)
            {
                foreach (var dr in request.Departments)
                {
                    _context.UserDepartments.Add(new UserDepartment
                    {
                        UserId = newUser.Id,
                        DepartmentId = Guid.Parse(dr.DepartmentId)
                    });
                }

                // push department training versions
                foreach (var department in request.Departments)
                {
                    // Loads each department's trainings with the same module, assessment, setting
                    // and question graph as the team query, so both feed the assignment loop
                    // alike.
                    var trainings = await _context.DepartmentTrainings
                                      .Where(tt => tt.DepartmentId == Guid.Parse(department.DepartmentId))
                                      .Include(x => x.Training)
                                      .ThenInclude(x => x.Modules)
                                      .ThenInclude(m => m.ModuleAssessment)
                                      .ThenInclude(ma => ma.AssessmentSetting)
                                      .Include(x => x.Training)
                                      .ThenInclude(x => x.Assessment)
                                      .ThenInclude(a => a.AssessmentSetting)
                                      .Include(x => x.Training)
                                      .ThenInclude(x => x.Assessment)
                                      .ThenInclude(a => a.AssessmentQuestions)
                                      .Select(x => x.Training)
                                      .Distinct()
                                      .ToListAsync();

                    foreach (var t in trainings)
                    {
                        var newDeptTraining = new DepartmentTraining
                        {
                            TrainingId = t.Id,
                            DepartmentId = Guid.Parse(department.DepartmentId),
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow,
                        };
                        _context.DepartmentTrainings.Add(newDeptTraining);
                    }

                    // Department trainings join the same pooled list, so a training shared with a
                    // team is assigned only once.
                    listOfIngestedTrainings.AddRange(trainings);
                }
            }

            // Location memberships follow the same pattern as teams and departments, but are not
            // saved in their own block.
            if (request.Locations is not null && request.Locations.Count > 0)
            {
                foreach (var location in request.Locations)
                {
                    _context.UserLocations.Add(new UserLocation
                    {
                        UserId = newUser.Id,
                        LocationId = Guid.Parse(location.LocationId)
                    });
                }

                // push training versions of location
                foreach (var location in request.Locations)
                {
                    // Uses the same eager-loading shape as the team and department queries so that
                    // every pooled training exposes the same navigation data.
                    var trainings = await _context.LocationTraining
                        .Where(tt => tt.LocationId == Guid.Parse(location.LocationId))
                        .Include(x => x.Training)
                        .ThenInclude(x => x.Modules)
                        .ThenInclude(m => m.ModuleAssessment)
                        .ThenInclude(ma => ma.AssessmentSetting)
                        .Include(x => x.Training)
                        .ThenInclude(x => x.Assessment)
                        .ThenInclude(a => a.AssessmentSetting)
                        .Include(x => x.Training)
                        .ThenInclude(x => x.Assessment)
                        .ThenInclude(a => a.AssessmentQuestions)
                        .Select(x => x.Training)
                        .Distinct()
                        .ToListAsync();

                    foreach (var t in trainings)
                    {
                        var newLocaTraining = new LocationTraining
                        {
                            TrainingId = t.Id,
                            LocationId = Guid.Parse(location.LocationId),
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow,
                        };
                        _context.LocationTraining.Add(newLocaTraining);
                    }

                    // After this, the list holds every training reached through any membership,
                    // duplicates included.
                    listOfIngestedTrainings.AddRange(trainings);
                }
            }

            // Fetch watermark text for this user
            var setting = await _context.Settings
                .FirstOrDefaultAsync(q => q.UserId == parentId);
            // The watermark comes from the parent's settings, and an empty string is used when the
            // parent has none.
            string watermarkText = setting?.WaterMarkText ?? "";

            // assign training packages versions
            // also handle assessment push
            foreach (var training in listOfIngestedTrainings)
            {
                // Add asssessment
                var assessment = training.AssessmentId.HasValue ? training.Assessment : null;

                // check if this training is already assigned
                var assignedTraining = await _context.AssignedTrainings
                    .Include(at => at.Training)
                    .Include(at => at.AssignedModules)
                    .ThenInclude(am => am.AssignedAssessments)
                    .FirstOrDefaultAsync(at => at.TrainingId == training.Id && at.AssignedToId == newUser.Id);

                // if training is not assigned, assign it
                if (assignedTraining == null)
                {
                    // Training-level scores come from the training's own assessment. TotalScore
                    // sums its question scores, so questions worth 5, 5 and 10 give 20. With no
                    // assessment, the numbers are 0 and RetakeDelay is null. AssignedById records
                    // the creating admin, not the parent.
                    assignedTraining = new AssignedTraining
                    {
                        AssignedAt = DateTime.UtcNow,
                        TrainingId = training.Id,
                        Version = training.Version,
                        AssignedToId = newUser.Id,
                        // assessment
                        PassingPercentage = assessment?.AssessmentSetting?.PassingPercentage ?? 0,
                        MaxAttemptCount = assessment?.AssessmentSetting?.MaxAttemptCount ?? 0,
                        RetakeDelay = assessment?.AssessmentSetting?.RetakeDelay,
                        TotalScore = assessment?.AssessmentQuestions?.Sum(q => q.Score) ?? 0,
                        AssignedById = user.Id,
                        AttestationStatus = AttestationStatusEnum.Pending,
                        WaterMarkText = watermarkText
                    };

                    // Adding the assignment before its modules lets the module rows point at
                    // assignedTraining.Id from the tracked entity.
                    _context.AssignedTrainings.Add(assignedTraining);

                    // Assigning training's module
                    foreach (var trainingModule in training.Modules)
                    {
                        // Every module of the training gets an assigned-module row, whether or not
                        // it has an assessment.
                        var assignedTraingModule = new AssignedTrainingModule
                        {
                            AssignedTrainingId = assignedTraining.Id,
                            TrainingModuleId = trainingModule.Id,
                        };

                        // Modules without an assessment stop after this row, because of the
                        // continue below.
                        _context.AssignedTrainingModules.Add(assignedTraingModule);

                        // If module didn't have assessment
                        // skip
                        if (trainingModule.ModuleAssessment is null) continue;

                        // add assessment
                        var assignedAssessment = new AssignedAssessment
                        {
                            AssignedAt = DateTime.UtcNow,
                            AssessmentStatus = AssessmentStatusEnum.NotAttempted,
                            ProgressStatus = TrainingProgressStatus.InProgress,
                            AssessmentId = trainingModule.ModuleAssessment.Id,
                            AssignedTrainingModuleId = assignedTraingModule.Id,
                            UserId = newUser.Id,
                            // assessment modification settings
                            IsRetakeEnabled = trainingModule.ModuleAssessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                            RetakeDelay = trainingModule.ModuleAssessment.AssessmentSetting?.RetakeDelay,
                            MaxAttemptCount = trainingModule.ModuleAssessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                            TotalScore = trainingModule.ModuleAssessment.AssessmentSetting?.TotalScore ?? 0,
                            PassingPercentage = trainingModule.ModuleAssessment.AssessmentSetting?.PassingPercentage ?? 0
                        };

                        // Unlike the training level, a module assessment's TotalScore is read from
                        // its setting rather than summed from questions. A missing setting gives
                        // 0, false or null values.
                        _context.AssignedAssessments.Add(assignedAssessment);
                        // Saves after each module assessment, so the assignment, its modules and
                        // their assessments are written as the loop proceeds.
                        await _context.SaveChangesAsync();
                    }

                    // This save also makes the assignment visible to the lookup above. When the
                    // same training comes up again in the list, it is found and skipped.
                    await _context.SaveChangesAsync();
                }
            }
            // Writes anything still pending, such as department and location memberships when no
            // trainings were pooled.
            await _context.SaveChangesAsync();

            // fetch the created user for the response
            var createdUser = await _context.Users
                .Include(x => x.UserRoles).ThenInclude(x => x.Role)
                .Where(x => x.Id == newUser.Id)
                .FirstOrDefaultAsync();

            // The user is reloaded with its roles and role details because the response mapping
            // needs them.
            if (createdUser is null)
                return ApiResult.ResponseServerError("Failed to retrieve the created user.");

            // The audit entry names the caller as actor and the new user as target, and is written
            // only after all saves succeed.
            await _securityAuditLogService.LogAsync(
                SecurityAuditEventType.UserCreated,
                description: $"{userInfo.Name} has created an account for the new user,{newUser.FirstName}{newUser.LastName}",
                actorUserId: userInfo.Id,
                targetUserId: newUser.Id);
            // The mapped response is built from the reloaded entity, not from the newUser
            // instance.
            return ApiResult.ResponseSuccess(_mapper.Map<UserDetailResponse>(createdUser), $"You have successfully create a user '{newUser.FirstName}'!");
        }
        catch (Exception ex)
        {
            // An inner exception's message is preferred when one exists, such as the database
            // error wrapped by a failed save. Otherwise the outer message is used.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion
}
