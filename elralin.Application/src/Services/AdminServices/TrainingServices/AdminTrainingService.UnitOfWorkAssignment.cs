/*
 * Assigns one or more trainings to users in a single call, then sends each assigned user an email
 * notice through the mediator. The method first checks that a settings row, the target user and
 * the training exist, and applies department and department-admin checks. It then builds unsaved
 * AssignedTraining records, each with one module row per training module and one assessment row
 * per module that has an assessment. All records go to the repository in one AddRangeAsync call,
 * and emails are sent only when that call's returned count matches the number of records built.
 */
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.SharedInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Requests.SharedRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.SharedResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Enums.RelationshipEntities;
using elralin.Domain.Enums.TrainingHistory;
using elralin.Domain.Interfaces.Data;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Auth;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using OneOf.Types;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService(IUnitOfWork unitOfWork, IMapper mapper, IMediator mediator)
    : IAdminTrainingService, IAppService
{
    /// <summary>
    /// In Single mode it acts on request.UserId only; in Bulk mode it resolves a list of user IDs
    /// from request.TrainingAssignmentCategory. adminId identifies the assigning admin;
    /// selfTraining decides whether the assigner is recorded as the user.
    /// </summary>
    public async Task<ApiResult> AssignTrainingAsync(AssignTrainingRequest request, TrainingCategoryEnum type,
        Guid? adminId = null, bool? selfTraining = null)
    {
        // Stays false unless an adminId is given together with selfTraining == true. It controls
        // both AssignerIsUser and whether AdminId is stored on each new record.
        var assignerIsUser = false;
        // The settings row is loaded only to confirm that one exists. The `x => true` predicate
        // takes whichever row the repository returns first.
        var setting = await unitOfWork.GetRepository<Setting>().GetFirstOrDefaultAsync(
            predicate: x => true,
            enableTracking: false);

        if (setting == null)
            return ApiResult.Failure(SharedResponse.NotFound("Settings"));

        // In Bulk mode this user must still exist, even though the records are built for the
        // resolved user list instead.
        var user = await unitOfWork.GetRepository<User>()
            .GetFirstOrDefaultAsync(predicate: x => x.Id == request.UserId);

        if (user == null)
            return ApiResult.Failure(AdminResponse.UserNotFound());

        // The training named by request.TrainingId is loaded here. Its Title is the fallback text
        // in the email when a training ID is missing from training_titles.
        var training = await unitOfWork.GetRepository<Training>()
            .GetFirstOrDefaultAsync(
                include: x => x.Include(x => x.Modules).ThenInclude(x => x.Assessment),
                predicate: x => x.Id == request.TrainingId);

        if (training == null)
            return ApiResult.Failure(AdminResponse.TrainingNotFound());

        // Check if user belongs to a dept that includes this training
        if (training.IsDepartmental)
        {
            // Collects the department IDs of every non-deleted department membership of
            // request.UserId.
            var departmentTrainingIds = await unitOfWork.GetRepository<AssignedDepartment>()
                .GetListAsync(selector: x => x.DepartmentId,
                    predicate: x => x.UserId == request.UserId
                                    && x.Deleted == null,
                    enableTracking: false);

            var departmentTrainingIdsList = departmentTrainingIds.Select(x => x).ToList();

            if (departmentTrainingIdsList.Count != request.TrainingIds.Count)
                return ApiResult.Failure(AdminResponse.TrainingNotInUserDepartment());
        }

        //Confirm if the request is self selecting
        if (adminId != null)
        {
            //Confirm if the admin is the department admin
            if (selfTraining == false)
            {
                // Looks for a live DepartmentAdmin link between this admin and the target user. If
                // none exists, the request is refused as forbidden.
                var user_is_department_admin = await unitOfWork.GetRepository<DepartmentAdmin>()
                    .GetFirstOrDefaultAsync(predicate: x => x.AdminId == adminId
                                                            && x.UserId == request.UserId
                                                            && x.Deleted == null);

                if (user_is_department_admin == null)
                    return ApiResult.Failure(SharedResponse.Forbidden());
            }

            // If admin and self training, bypass department admin check, just assign to self
            assignerIsUser = selfTraining == true;
        }

        var assigned_trainings = new List<AssignedTraining>();
        // Maps each training ID to its title so that every email names the training it refers to.
        var training_titles = new Dictionary<Guid, string>();
        switch (type)
        {
            // Single mode assigns every requested training to the one user in request.UserId.
            case TrainingCategoryEnum.Single:

                //check if training already exists
                var existing_trainings = await unitOfWork.GetRepository<AssignedTraining>()
                    .GetListAsync(predicate: x => x.UserId == request.UserId
                                                  && request.TrainingIds.Contains(x.TrainingId)
                                                  && x.Status == AssignedTrainingStatuses.Active,
                        enableTracking: false);

                if (existing_trainings.Count > 0)
                    return ApiResult.Failure(AdminResponse.TrainingAlreadyAssigned());

                foreach (var trainingId in request.TrainingIds)
                {
                    // Each training is reloaded with its modules and their assessments, because
                    // those drive the child rows created below. An unknown ID aborts the request,
                    // and nothing built so far is saved.
                    var current_training = await unitOfWork.GetRepository<Training>()
                        .GetFirstOrDefaultAsync(
                            include: x => x.Include(x => x.Modules).ThenInclude(x => x.Assessment),
                            predicate: x => x.Id == trainingId);

                    if (current_training == null)
                        return ApiResult.Failure(AdminResponse.TrainingNotFound());

                    training_titles[trainingId] = current_training.Title;

                    // get assigned training
                    var assigned_training = new AssignedTraining
                    {
                        AdminId = assignerIsUser ? null : adminId,
                        AssignerIsUser = assignerIsUser,
                        ExpirationDate = request.ExpirationDate,
                        Status = AssignedTrainingStatuses.Active,
                        TrainingCompletion = 0,
                        TrainingId = trainingId,
                        UserId = request.UserId
                    };

                    // Each module gets a progress row starting at 0. An assessment row with zero
                    // attempts, pass mark 0 and PassStatus false is added only when the module has
                    // an assessment. For example, 3 modules with 1 assessment give 3 module rows
                    // and 1 assessment row.
                    foreach (var module in current_training.Modules)
                    {
                        assigned_training.AssignedTrainingModules.Add(new AssignedTrainingModule
                        {
                            ModuleCompletion = 0,
                            Module = module
                        });

                        if (module.Assessment != null)
                        {
                            assigned_training.AssignedAssessments.Add(new AssignedAssessment
                            {
                                NumberOfAttempts = 0,
                                PassMark = 0,
                                PassStatus = false,
                                Assessment = module.Assessment
                            });
                        }
                    }

                    assigned_trainings.Add(assigned_training);
                }

                break;
            // Bulk mode builds records for every pairing of a requested training with a resolved
            // user.
            case TrainingCategoryEnum.Bulk:  //['all', 'by_department', 'by_position']

                List<Guid> userIds;
                switch (request.TrainingAssignmentCategory)
                {
                    case TrainingAssignmentCategoryEnum.All:

                        // All covers every non-deleted user whose role is Trainee. request.UserIds
                        // is ignored in this case.
                        userIds = await unitOfWork.GetRepository<User>()
                            .GetListAsync(
                                selector: x => x.Id,
                                predicate: x => x.UserType.Role == UserRoleEnum.Trainee
                                                && x.Deleted == null,
                                enableTracking: false);

                        break;
                    /*The assumption here is that the UserIds array will
                   only contain user IDs from one department*/
                    case TrainingAssignmentCategoryEnum.ByDepartment:

                        // Only the first entry of request.UserIds is used to find the department.
                        // First() throws if UserIds is empty.
                        var deptId = await unitOfWork.GetRepository<AssignedDepartment>()
                            .GetFirstOrDefaultAsync(
                                selector: x => x.DepartmentId,
                                predicate: x => x.UserId == request.UserIds.First()
                                                && x.Deleted == null,
                                enableTracking: false);

                        // Every user with a live membership in that department is then targeted,
                        // including users not listed in the request.
                        userIds = await unitOfWork.GetRepository<AssignedDepartment>()
                            .GetListAsync(
                                selector: x => x.UserId,
                                predicate: x => x.DepartmentId == deptId
                                                && x.Deleted == null,
                                enableTracking: false);

                        break;
                    // Any category other than All and ByDepartment uses request.UserIds exactly as
                    // sent.
                    default: //'by_position'
                        userIds = request.UserIds;
                        break;
                }

                var assigned_training_ids = new List<Guid>();

                foreach (var trainingId in request.TrainingIds)
                {
                    // check if training exists
                    if (!await unitOfWork.GetRepository<Training>()
                            .ExistsAsync(x => x.Id == trainingId
                                              && x.Deleted == null))
                        return ApiResult.Failure(AdminResponse.TrainingNotFound());

                    var current_training = await unitOfWork.GetRepository<Training>()
                        .GetFirstOrDefaultAsync(
                            include: x => x.Include(x => x.Modules).ThenInclude(x => x.Assessment),
                            predicate: x => x.Id == trainingId);

                    training_titles[trainingId] = current_training.Title;

                    //loop through user array
                    foreach (var user_id in userIds)
                    {
                        //check if training already exists
                        var existing_training = await unitOfWork.GetRepository<AssignedTraining>()
                            .GetFirstOrDefaultAsync(predicate: x => x.UserId == user_id
                                                                    && x.TrainingId == trainingId
                                                                    && x.Status == AssignedTrainingStatuses.Active,
                                enableTracking: false);

                        if (existing_training != null)
                        {
                            continue;
                        }

                        // get assigned training
                        var assigned_training = new AssignedTraining
                        {
                            AdminId = assignerIsUser ? null : adminId,
                            AssignerIsUser = assignerIsUser,
                            ExpirationDate = request.ExpirationDate,
                            Status = AssignedTrainingStatuses.Active,
                            TrainingCompletion = 0,
                            TrainingId = trainingId,
                            UserId = user_id
                        };

                        foreach (var module in current_training.Modules)
                        {
                            assigned_training.AssignedTrainingModules.Add(new AssignedTrainingModule
                            {
                                ModuleCompletion = 0,
                                Module = module
                            });

                            if (module.Assessment != null)
                            {
                                assigned_training.AssignedAssessments.Add(new AssignedAssessment
                                {
                                    NumberOfAttempts = 0,
                                    PassMark = 0,
                                    PassStatus = false,
                                    Assessment = module.Assessment
                                });
                            }
                        }

                        assigned_trainings.Add(assigned_training);
                    }
                }

                foreach (var id in assigned_training_ids)
                {
                    var assigned_training = await unitOfWork.GetRepository<AssignedTraining>()
                        .GetFirstOrDefaultAsync(
                            include: x => x.Include(y => y.AssignedTrainingModules)
                                .Include(y => y.AssignedAssessments),
                            predicate: x => x.Id == id,
                            enableTracking: false);

                    assigned_trainings.Add(assigned_training);
                }

                break;
        }

        // Every built record is passed in one call. A returned value different from the list
        // length is reported as a failed assignment, and no emails are sent.
        var i = await unitOfWork.GetRepository<AssignedTraining>()
            .AddRangeAsync(assigned_trainings);

        if (i == assigned_trainings.Count)
        {
            // One email goes out per record, so a user given two trainings receives two emails.
            foreach (var assignedTraining in assigned_trainings)
            {
                // The assigned user is reloaded per record because in Bulk mode the records target
                // users other than request.UserId.
                var assignedUser = await unitOfWork.GetRepository<User>()
                    .GetFirstOrDefaultAsync(
                        predicate: x => x.Id == assignedTraining.UserId,
                        enableTracking: false);

                // The email action carries the recipient's first name and address, the training
                // title and the expiration date. The year is taken from today's date.
                Action action = new()
                {
                    Type = ActionTypeEnum.Email,
                    Data = new DataAction
                    {
                        MailObj = new Mail
                        {
                            Template = "AssignTrainingEmail",
                            Subject = "New Training Assigned",
                            FirstName = assignedUser.Firstname,
                            PlainText = $"You have been assigned a new training, \"{training_titles.GetValueOrDefault(assignedTraining.TrainingId, training.Title)}\" with expiration of {assignedTraining.ExpirationDate}",
                            Token = "",
                            Email = assignedUser.Email,
                            Year = DateTime.Today.Year.ToString()
                        }
                    },
                    Instruction = default
                };
                
                // Emails are sent one at a time. The first failed send returns its result at once,
                // and records after it get no email, although the add call above has already run.
                var actionResult = await mediator.Send(action);
                
                if (actionResult.IsSuccess == false)
                    return actionResult;
            }

            // Success is returned only after every email has been sent without a failure.
            return ApiResult.Success(AdminResponse.TrainingAssigned());
        }

        return ApiResult.Failure(AdminResponse.FailedToAssignTraining());
    }
}
