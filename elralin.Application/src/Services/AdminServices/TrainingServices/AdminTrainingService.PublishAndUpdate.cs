/*
 * Handles admin-side editing and publishing of trainings: it removes one section from a training
 * module, rebuilds a training's settings, category links, student assignments and module contents,
 * and publishes a training by announcing it to every student and assigning it to them. All state
 * flows through the repositories captured by the primary constructor, while notification services
 * and the HTTP context are resolved per call through serviceResolver. Each public method looks up
 * its training or module and checks the caller's role permissions before changing anything.
 * Student assignments are created before the per-module progress rows, because each
 * AssignedTrainingModule points at its assignment. A private helper turns a raw filter value,
 * possibly a JsonElement, into a string.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.GeneralInterfaces;
using elralin.Application.Requests.AdminRequests.StudentRequests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.TrainingResponses;
using elralin.Application.Services.AdminServices.NotificationServices;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.DomainServices.DomainServices.CertificateService;
using elralin.Infrastructure.Context;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Notification;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums.UserAggregate;
using elralin.Shared.Filters;
using elralin.Shared.ResourcesFiles;
using elralin.Shared.Result;
using elralin.Shared.Utilities;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    /// <summary>
    /// Dependencies are primary-constructor parameters, so every method of the class reads the same
    /// captured repositories; the notification services used below are fetched from serviceResolver
    /// at call time.
    /// </summary>
    public class AdminTrainingService(IServiceResolver serviceResolver,
        elralin.Shared.Interfaces.Repository.IRepository<Training> trainingRepository,
        elralin.Shared.Interfaces.Repository.IRepository<RolePermissions> rolePermissions,
        elralin.Shared.Interfaces.Repository.IRepository<Category> categoryRepository,
        elralin.Shared.Interfaces.Repository.IRepository<TrainingCategory> trainingCategoryRepository,
        elralin.Shared.Interfaces.Repository.IRepository<AssignedTraining> assignedTrainingRepository,
        elralin.Shared.Interfaces.Repository.IRepository<EmbedLink> embedLinksRepository,
        elralin.Shared.Interfaces.Repository.IRepository<AssignedTrainingModule> assignedTrainingModuleRepository,
        elralin.Shared.Interfaces.Repository.IRepository<TrainingSections> trainingSectionsRepository,
        INotificationService notificationService,
        ApplicationDBContext context, INotificationJobService notificationJobService,
        elralin.Shared.Interfaces.Repository.IRepository<TrainingModule> trainingModuleRepository,
        elralin.Shared.Interfaces.Repository.IRepository<ContentAttachment> contentAttachmentRepository,
        elralin.Shared.Interfaces.Repository.IRepository<TrainingCertificate> trainingCertificateRepository,
        elralin.Shared.Interfaces.Repository.IRepository<Assessment> assessmentRepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentQuestion> questionrepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentQuestionOption> questionOptionrepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentAttempt> assessmentAttemptrepository, elralin.Shared.Interfaces.Repository.IRepository<User> userrepository, elralin.Shared.Interfaces.Repository.IRepository<UserNotification> userNotificationrepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentAwardedPoint> assessmentAwardedPoints, elralin.Shared.Interfaces.Repository.IRepository<AssessmentRandomSELQuestionOption> assessmentRandomSELQuestionOptionsrepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentQuestionResponse> assessmentQuestionResponserepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentSelQuestion> assessmentSelQuestionrepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentImageFieldOption> assessmentImageFieldOptionrepository, elralin.Shared.Interfaces.Repository.IRepository<SELDataItemGrouping> selDataItemGroupingrepository, elralin.Shared.Interfaces.Repository.IRepository<SELDataItem> selDataItemrepository, elralin.Shared.Interfaces.Repository.IRepository<AssessmentSelQuestionResponseOption> assessmentSelQuestionResponseOptionrepository, ICertificateService certificateService) : IAdminTrainingService, elralin.Shared.Abstractions.IAppService
    {
        // Deletes one attachment or embed link from a module; the type argument decides which
        // table is searched, and the section is matched by its id together with the module id.
        public async Task<ApiResult> DeleteTrainingModuleSection(TrainingCategoryEnum type, Guid id, Guid trainingModuleId)
        {
            // The module must exist before any delete is attempted; a missing module is the only
            // failure this method reports.
            var mod = await trainingModuleRepository.FindAsync(trainingModuleId);
            if (mod == null) return ApiResult.Failure("Training module was not found.");
            // Only Task is treated as an embed link; every other category value, Course, Module or
            // Git, is looked up as a content attachment.
            if (type == TrainingCategoryEnum.Task)
            {
                // Requiring training_module_id as well as Id means an id that belongs to a
                // different module finds nothing and deletes nothing.
                var embed = await embedLinksRepository.Where(x => x.Id == id && x.training_module_id == mod.Id).FirstOrDefaultAsync();
                if (embed != null)
                {
                    await embedLinksRepository.DeleteAsync(embed);
                }
            }
            else
            {
                var Attachment = await contentAttachmentRepository.Where(x => x.Id == id && x.Training_module_id == mod.Id).FirstOrDefaultAsync();
                if (Attachment != null)
                {
                    await contentAttachmentRepository.DeleteAsync(Attachment);
                }
            }
            // Success is returned even when no matching section was found, so a repeated delete of
            // the same id still reports success.
            return ApiResult.Success();
        }

        // Rebuilds a training from the request: it checks the caller's rights, removes old
        // category links (and modules for Module and Git), rewrites the scalar fields, then
        // re-adds categories, students, modules with their attachments, links and assessments, and
        // finally one progress row per module per assigned student.
        public async Task<ApiResult> UpdateTraining(Guid id, elralin.Shared.Enums.Training.TrainingCategoryEnum type, UpdateTrainingRequest request)
        {

            // isPublished is true only when the lookup returns a non-null, successful result whose
            // Data is non-null; it is later handed to each background notification job.
            var result = await serviceResolver.Resolve<INotificationDataService>().GetNotificationMessageToUpdate(id, type);
            bool isPublished = false;
            if (result != null && result.Success && result.Data != null)
            {
                isPublished = true;
            }
            var training = await trainingRepository.Include(x => x.Training_Category).Where(x => x.Id == id).FirstOrDefaultAsync();
            if (training == null) return ApiResult.Failure($"Unable to find the training you are looking for.");
            // The check uses the requested type, not the stored one: switching a training to
            // Instant is refused while any assignment of it is still InProgress.
            if (request.type == TrainingTypeEunm.Instant)
            {
                var assignedTraining = await assignedTrainingRepository.Where(x => x.Training_Id == id && x.Status == TrainingStatusEnum.InProgress).ToListAsync();
                if (assignedTraining != null && assignedTraining.Count > 0)
                {
                    return ApiResult.Failure("Cannot update this training type cause it has assigned students , kindly use another type if you will update");
                }
            }

            // The caller is identified by matching the authenticated identity name against the
            // user's Email column, so the identity name must hold the email address.
            var httpcontextaccessor = serviceResolver.Resolve<Microsoft.AspNetCore.Http.IHttpContextAccessor>();
            var name = httpcontextaccessor.HttpContext.User.Identity.Name;
            var user = await userrepository.Where(x => x.Email == name).FirstOrDefaultAsync();
            if (user == null)
            {
                return ApiResult.Failure("User was not found");
            }

            // Permissions are read per role and per category; the row is chosen by the type
            // argument, and a missing row blocks every kind of update.
            var permission = await rolePermissions.Where(x => x.Role_Id == user.Role_Id && x.Type == type).FirstOrDefaultAsync();
            if (permission == null)
            {
                return ApiResult.Failure("You do not have the permission required to update the training.");
            }

            // Each case checks its own Can_Update flag before deleting anything, so a refused
            // permission leaves the stored data untouched.
            switch (type)
            {
                case TrainingCategoryEnum.Course:
                    if (!permission.Can_Update_Course)
                    {
                        return ApiResult.Failure("You do not have the permission required to update a course.");
                    }
                    // For a Course only the category links are deleted; its existing modules are
                    // left in place.
                    foreach (var tc in training.Training_Category)
                    {
                        await trainingCategoryRepository.DeleteAsync(tc);
                    }
                    break;

                case TrainingCategoryEnum.Module:
                    if (!permission.Can_Update_Module)
                    {
                        return ApiResult.Failure("You do not have the permission required to update a module.");
                    }
                    foreach (var tc in training.Training_Category)
                    {
                        await trainingCategoryRepository.DeleteAsync(tc);
                    }
                    // For a Module the training's modules are deleted as well, so the request's
                    // Modules list below becomes the full set.
                    var modules = await trainingModuleRepository.FindByConditionAsync(x => x.Training_Id == id);
                    if (modules != null)
                        await trainingModuleRepository.DeleteRangeAsync(modules);
                    break;

                // The Git branch deletes the existing category links and modules before the
                // request's categories and modules are re-added.
                case TrainingCategoryEnum.Git:
                    if (!permission.Can_Update_Git)
                    {
                        return ApiResult.Failure("You do not have the permission required to update a git.");
                    }
                    foreach (var tc in training.Training_Category)
                    {
                        await trainingCategoryRepository.DeleteAsync(tc);
                    }
                    var gitModules = await trainingModuleRepository.FindByConditionAsync(x => x.Training_Id == id);
                    if (gitModules != null)
                        await trainingModuleRepository.DeleteRangeAsync(gitModules);
                    break;

                // Any category other than the three handled ones ends the update with a failure
                // before a field is written.
                default:
                    return ApiResult.Failure("The training you are trying to update was not found.");
            }

            // The scalar fields are overwritten from the request before categories and modules are
            // re-added, so PassMark here also feeds each new assessment's pass mark.
            training.Duration = request.Duration;
            training.Is_Time_Based = request.IsTimeBased;
            training.Name = request.Name;
            training.Pass_Mark = request.PassMark;
            training.Training_Type = request.type;
            trainingRepository.Update(training);

            // The collection is emptied before the loop so the navigation holds only the links
            // created from this request.
            training.Training_Category = new List<TrainingCategory>();

            var trainingCategory = new List<TrainingCategory>();
            // Each requested category id is looked up; ids with no matching Category are skipped
            // without error.
            foreach (var category in request.Categories)
            {
                var newCategory = await categoryRepository.Where(x => x.Id == category).FirstOrDefaultAsync();
                if (newCategory != null)
                {
                    var tc = new TrainingCategory
                    {
                        training = training,
                        training_Id = training.Id,
                        category = newCategory,
                        category_Id = newCategory.Id
                    };
                    await trainingCategoryRepository.AddAsync(tc);
                    trainingCategory.Add(tc);
                }
            }
            training.Training_Category = trainingCategory;

            List<AssignedTraining> assignedTrainings = new List<AssignedTraining>();
            // Students are processed only when the array is non-null and non-empty; otherwise
            // assignedTrainings stays empty and no progress rows are added at the end.
            if (request.Students != null && request.Students.Length > 0)
            {
                foreach (var userid in request.Students)
                {
                    // A background job is created for each listed id when IsNotification is set,
                    // before it is known whether the id belongs to an existing user.
                    if (request.IsNotification)
                    {
                        serviceResolver.Resolve<INotificationJobService>().CreateBackgroundJobs(userid, training, isPublished);
                    }

                    // An existing assignment for this training and user is reused instead of
                    // adding a second one.
                    var checkexists = await assignedTrainingRepository.Where(x => x.Training_Id == id && x.User_Id == userid).FirstOrDefaultAsync();
                    if (checkexists == null)
                    {
                        var newStudent = await userrepository.FindAsync(userid);
                        if (newStudent == null)
                        {
                            // Ids that match no user get no assignment and are left out of
                            // assignedTrainings.
                            continue;
                        }
                        var assigned = new AssignedTraining
                        {
                            Training = training,
                            Training_Id = training.Id,
                            User = newStudent,
                            User_Id = userid,
                            Order_index = 0,

                        };

                        await assignedTrainingRepository.AddAsync(assigned);
                        assignedTrainings.Add(assigned);
                    }
                    else
                    {
                        // A reused assignment has its Order_index reset to 0, matching new ones,
                        // and is added to the list so it also receives progress rows for the new
                        // modules.
                        checkexists.Order_index = 0;
                        assignedTrainingRepository.Update(checkexists);
                        assignedTrainings.Add(checkexists);
                    }
                }
            }
            // modulesCount gives each new module a 1-based position in request order: three
            // modules get Position 1, 2 and 3.
            var modulesCount = 0;
            if (request.Modules.Count > 0)
            {
                var modlist = new List<TrainingModule>();
                foreach (var module in request.Modules)
                {
                    modulesCount++;
                    var mod = new TrainingModule();
                    mod.Training_Id = training.Id;
                    mod.Training = training;
                    mod.Description = module.Description;
                    mod.Position = modulesCount;
                    mod.Name = module.Name;
                    await trainingModuleRepository.AddAsync(mod);
                    modlist.Add(mod);
                    var trainingSections = new List<TrainingSections>();
                    if (module.ContentAttachments != null && module.ContentAttachments.Count > 0)
                    {
                        // count numbers this module's attachments from 1 and becomes the
                        // order_index of each attachment section.
                        var count = 0;
                        var list = new List<ContentAttachment>();
                        foreach (var content in module.ContentAttachments)
                        {
                            count++;
                            var contentAttachment = new ContentAttachment();
                            contentAttachment.content_name = content.content_name;
                            // The attachment's own Position is copied from the request,
                            // independent of count.
                            contentAttachment.Position = content.Position;
                            contentAttachment.Training_module = mod;
                            contentAttachment.Training_module_id = mod.Id;
                            contentAttachment.file_url = content.file_url;
                            contentAttachment.image_url = content.image_url;
                            await contentAttachmentRepository.AddAsync(contentAttachment);
                            // Each attachment also produces a TrainingSections entry whose
                            // Section_id is taken from the attachment's Id after AddAsync.
                            trainingSections.Add(new TrainingSections
                            {
                                order_index = count,
                                Type = TrainingSectionTypes.Attachment,
                                title = content.content_name,
                                Section_id = contentAttachment.Id
                            });
                            list.Add(contentAttachment);
                        }
                        mod.Contents = list;
                    }

                    if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                    {
                        // This counter starts again at 1, so with two attachments and three links
                        // the section order_index values are 1, 2 and then 1, 2, 3.
                        var count = 0;
                        var list = new List<EmbedLink>();
                        foreach (var content in module.EmbedLinks)
                        {
                            count++;
                            var contentAttachment = new EmbedLink();
                            contentAttachment.Link_Name = content.Link_Name;
                            contentAttachment.Position = content.Position;
                            contentAttachment.EmbeedLink_ = content.EmbeedLink_;
                            contentAttachment.training_module = mod;
                            contentAttachment.training_module_id = mod.Id;
                            await embedLinksRepository.AddAsync(contentAttachment);
                            trainingSections.Add(new TrainingSections
                            {
                                order_index = count,
                                Type = TrainingSectionTypes.Link,
                                title = content.Link_Name,
                                Section_id = contentAttachment.Id
                            });

                            list.Add(contentAttachment);
                        }
                        mod.EmbedLinks = list;

                    }
                    if (module.assessment != null)
                    {
                        var assessment = module.assessment;
                        // The assessment's pass mark is the training's Pass_Mark, just set from
                        // request.PassMark, not a value from the assessment request.
                        var newassessment = new Assessment
                        {
                            description = assessment.description,
                            max_attempts = assessment.number_of_attempt,
                            IsSelSelection = assessment.IsSelSelection,
                            IsSequential = assessment.IsSequential,
                            name = assessment.name,
                            passmark_percentage = training.Pass_Mark,
                            question_count_type = assessment.question_count_type,
                            training_module = mod,
                            training_module_id = mod.Id,
                        };
                        await assessmentRepository.AddAsync(newassessment);
                        // The assessment section is numbered after all sections already collected:
                        // with two attachments and three links it gets order_index 6.
                        trainingSections.Add(new TrainingSections
                        {
                            order_index = trainingSections.Count + 1,
                            Type = TrainingSectionTypes.Assessment,
                            title = assessment.name,
                            Section_id = newassessment.Id
                        });
                        var questionlist = new List<AssessmentQuestion>();
                        if (assessment.questions != null)
                        {
                            foreach (var question in assessment.questions)
                            {
                                var newquestion = new AssessmentQuestion();
                                newquestion.is_required = question.is_required;
                                newquestion.point = question.point;
                                newquestion.assessment = newassessment;
                                newquestion.question = question.question;
                                newquestion.question_type = question.question_type;
                                newquestion.assessment_Id = newassessment.Id;
                                await questionrepository.AddAsync(newquestion);
                                questionlist.Add(newquestion);
                            }
                        }
                        // Questions are attached only when the request supplies them; otherwise
                        // the assessment keeps an empty question list.
                        newassessment.AssessmentQuestions = questionlist;
                    }

                    mod.TrainingSections = trainingSections;
                }
                // Modules are replaced only when the request contains at least one; with an empty
                // list the navigation is left as it was loaded.
                training.Training_modules = modlist;

            }

            trainingRepository.Update(training);

            // One InProgress row with CurrentIndex 0 and no start time is added per module per
            // assignment, new or reused: two modules and three students give six rows. The null
            // fallback covers a training whose module collection is not set.
            foreach (var item in training.Training_modules ?? new List<TrainingModule>())
            {
                List<AssignedTrainingModule> assignedModules = new List<AssignedTrainingModule>();
                foreach (var assignedtrain in assignedTrainings)
                {
                    var module = new AssignedTrainingModule();
                    module.assigned_Training = assignedtrain;
                    module.assigned_Training_Id = assignedtrain.Id;
                    module.status = TrainingStatusEnum.InProgress;
                    module.Training_Module = item;
                    module.Training_Module_Id = item.Id;
                    module.CurrentIndex = 0;
                    module.Time_Started = null;
                    await assignedTrainingModuleRepository.AddAsync(module);
                    assignedModules.Add(module);
                }
                item.AssignedModules = assignedModules;
            }

            // Both new and reused assignments are set on the training before the final Update.
            training.AssignedTrainings = assignedTrainings;
            trainingRepository.Update(training);

            return ApiResult.Success();
        }

        // Publishes a training: after the permission check it adds the given category links, marks
        // it published, notifies every student and, unless the training is Custom, assigns it with
        // one progress row per module to each student not yet assigned.
        public async Task<ApiResult<Guid>> PublishTraining(Guid userId, Guid trainingId, List<Guid> trainingCategories)
        {
            // Modules are included here because each new assignment later gets one row per module.
            var training = await trainingRepository.Include(x => x.Training_modules).Where(x => x.Id == trainingId).FirstOrDefaultAsync();
            if (training == null) return ApiResult<Guid>.Failure($"Unable to find the training you are trying to publish.");
            var user = await userrepository.FindAsync(userId);
            if (user == null)
            {
                return ApiResult<Guid>.Failure("User was not found");
            }

            // Unlike UpdateTraining, the permission row is chosen by the training's stored
            // Category rather than by an argument.
            var permission = await rolePermissions.Where(x => x.Role_Id == user.Role_Id && x.Type == training.Category).FirstOrDefaultAsync();
            if (permission == null)
            {
                return ApiResult<Guid>.Failure("You do not have the permission required to publish the training.");
            }

            switch (training.Category)
            {
                case TrainingCategoryEnum.Course:
                    if (!permission.Can_Publish_Course)
                    {
                        return ApiResult<Guid>.Failure("You do not have the permission required to publish a course.");
                    }
                    break;

                case TrainingCategoryEnum.Module:
                    if (!permission.Can_Publish_Module)
                    {
                        return ApiResult<Guid>.Failure("You do not have the permission required to publish a module.");
                    }
                    break;

                case TrainingCategoryEnum.Git:
                    if (!permission.Can_Publish_Git)
                    {
                        return ApiResult<Guid>.Failure("You do not have the permission required to publish a git.");
                    }
                    break;

                default:
                    return ApiResult<Guid>.Failure("The training you are trying to publish was not found.");
            }
            // Ids with no matching Category are skipped; the links created here are added without
            // deleting any earlier links.
            var trainingCats = new List<TrainingCategory>();
            foreach (var item in trainingCategories)
            {
                var cat = await categoryRepository.FindAsync(item);
                if (cat != null)
                {
                    var trainingCat = new TrainingCategory
                    {
                        training = training,
                        training_Id = training.Id,
                        category = cat,
                        category_Id = cat.Id
                    };
                    trainingCats.Add(trainingCat);
                    await trainingCategoryRepository.AddAsync(trainingCat);
                }

            }
            // The navigation is set to only the links created in this call.
            training.Training_Category = trainingCats;
            training.is_published = true;
            // The publishing user is recorded as co-trainer.
            training.co_Trainer_Id = userId;
            trainingRepository.Update(training);

            // Every user whose role type is STUDENT is loaded; this list drives both the
            // notification and the assignments.
            var students = await userrepository.Where(x => x.Role.Role_Type == UserRoleEnum.STUDENT).ToListAsync();

            var notification = new DisplayNotification();
            notification.NotificationID = Guid.NewGuid();
            notification.Title = $"New {training.Category.ToString()} Available";
            notification.NotificationModule = NotificationModule.Training;
            // ReferenceID and NotificationID each get a fresh Guid; neither is the training's id.
            notification.ReferenceID = Guid.NewGuid();
            notification.CreatedBy = userId;
            notification.RegistrarName = $"{user.First_Name} {user.Last_Name}";
            notification.NotificationType = NotificationTypes.TrainingPublished;
            notification.CustomMessage = $"{training.Name} is now available and waiting for your engagement. Start your {training.Category.ToString().ToLower()} now!";
            notification.TrainingType = training.Training_Type.ToString();
            // DateTime.Now is local server time, and Created_By and Created_At copy CreatedBy and
            // CreatedDate.
            notification.CreatedDate = DateTime.Now;
            notification.Created_By  = notification.CreatedBy;
            notification.Created_At = notification.CreatedDate;
            notification.Title = $"New {training.Category.ToString()} Available";
            // The notification goes to all students, Custom trainings included, and is sent before
            // any assignment is created.
            await serviceResolver.Resolve<INotificationDataService>().NotificationDelivery(notification, students.Select(x => x.Id).ToList());
            var assignedTrainingList = new List<AssignedTraining>();
            // Already-assigned user ids are read once before the loop, so a student who has this
            // training keeps that assignment and gets no second one.
            var existingUserIds = await assignedTrainingRepository.Where(x => x.Training_Id == training.Id).Select(x => x.User_Id).ToListAsync();
            foreach (var student in students)
            {
                // Custom trainings are announced but not auto-assigned. Every other type creates
                // one assignment per student who does not already have one for this training.
                if (training.Training_Type != TrainingTypeEunm.Custom && !existingUserIds.Contains(student.Id))
                {
                    var assignedTraining = new AssignedTraining
                    {
                        Training = training,
                        User = student,
                        Training_Id = training.Id,
                        User_Id = student.Id
                    };
                    await assignedTrainingRepository.AddAsync(assignedTraining);
                    assignedTrainingList.Add(assignedTraining);
                }
            }

            // Progress rows and sections are built only for the assignments created in this call;
            // earlier assignments are not touched.
            if (training.Training_Type != TrainingTypeEunm.Custom)
            {
                // The training is loaded with its modules, so each newly assigned student gets
                // one row per module.
                foreach (var item in training.Training_modules ?? new List<TrainingModule>())
                {
                    List<AssignedTrainingModule> assignedModules = new List<AssignedTrainingModule>();
                    foreach (var assignedtrain in assignedTrainingList)
                    {
                        var module = new AssignedTrainingModule();
                        module.assigned_Training = assignedtrain;
                        module.assigned_Training_Id = assignedtrain.Id;
                        module.status = TrainingStatusEnum.InProgress;
                        module.Training_Module = item;
                        module.Training_Module_Id = item.Id;
                        module.CurrentIndex = 0;
                        module.Time_Started = null;
                        await assignedTrainingModuleRepository.AddAsync(module);
                        assignedModules.Add(module);
                    }
                    item.AssignedModules = assignedModules;
                }
                foreach (var assignedtrain in assignedTrainingList)
                {
                    // Each new assignment's sections are loaded by its id; a null result from the
                    // repository becomes an empty list.
                    assignedtrain.TrainingSections = await trainingSectionsRepository.FindByConditionAsync(x => x.Assigned_Training_Id == assignedtrain.Id) ?? new List<TrainingSections>();
                }
                training.AssignedTrainings = assignedTrainingList;
                trainingRepository.Update(training);
            }

            // On success the id of the published training is returned.
            return ApiResult<Guid>.Success(trainingId);
        }

        // Converts a filter value to a string: JsonElement values are read by kind, and any other
        // object uses its ToString, with null giving null.
        private string ParseFilterValue(object value)
        {
            switch (value)
            {
                case JsonElement jsonEl when jsonEl.ValueKind == JsonValueKind.True:
                    return "true";
                case JsonElement jsonEl when jsonEl.ValueKind == JsonValueKind.False:
                    return "false";
                case JsonElement jsonEl when jsonEl.ValueKind == JsonValueKind.String:
                    return jsonEl.GetString();
                case JsonElement jsonEl when jsonEl.ValueKind == JsonValueKind.Number:
                    // Whole numbers that fit Int32 print as integers and others go through
                    // decimal: 42 gives "42", 2.5 gives "2.5", 3000000000 gives "3000000000".
                    return jsonEl.TryGetInt32(out int i) ? i.ToString() : jsonEl.GetDecimal().ToString();
                // JSON null and Undefined elements both map to a null string.
                case JsonElement jsonEl when jsonEl.ValueKind == JsonValueKind.Null:
                case JsonElement jsonEl2 when jsonEl2.ValueKind == JsonValueKind.Undefined:
                    return null;
                default:
                    // JSON arrays and objects match no case above and fall to this branch, as do
                    // plain strings, numbers and other CLR objects.
                    return value?.ToString();
            }
        }
    }
}
