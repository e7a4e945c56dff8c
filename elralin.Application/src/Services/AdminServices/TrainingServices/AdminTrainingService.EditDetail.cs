/*
 * Loads one training for an editing screen and returns it as a `TrainingFullDetailResponse`. The
 * training must match the requested id and category and belong to the account that the parent
 * lookup returns for the caller. The method first checks that the caller exists. It then loads the
 * training with all its related data in one eager-loaded query and lets the mapper fill the base
 * fields. Next it rebuilds the module list by hand, using a path chosen by how the training was
 * initiated. It asks file storage for URLs for attachments and the cover image, and converts the
 * creation time to the caller's timezone. Any exception is logged and returned as a server error.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        #region GetTrainingByIdForEditScenarioAsync
        /// <summary>
        /// Returns not found if the id exists but belongs to another parent account or has a
        /// different category, because all three conditions are part of one query. Only the
        /// `Created` and `Uploaded` initiated types get hand-built modules. For any other type,
        /// `Modules` keeps whatever the mapper produced.
        /// </summary>
        public async Task<ApiResult<TrainingFullDetailResponse>> GetTrainingByIdForEditScenarioAsync(Guid id, Shared.Enums.Training.TrainingCategoryEnum type)
        {

            #region GetTrainingByIdForEditScenarioAsync
            try
            {

                #region Extract Token Details  

                // The timezone and date format are read before any database work. Only those two
                // values are used, at the very end, to reformat `CreatedAt`.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                #endregion

                var userInfo = _currentUser.GetCurrentUser();


                // The caller's id comes from the current-user accessor, but it must still match a
                // row in `Users`. A token for a user that no longer exists gets an unauthorized
                // result before any training data is read.
                if ((await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync()) == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                } 
                // Trainings are filtered by this parent id, not by the caller's own id. Whoever
                // the parent lookup maps to the same parent sees the same trainings.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id); 
                // Every related collection the response needs is loaded in this single query, so
                // the loops below only read navigation properties. Questions are ordered by
                // `CreatedAt` inside the include, so they reach the response in creation order.
                // Answers are not ordered here and are sorted by `Index` later. Removing an
                // include leaves that navigation null or empty, and the matching section of the
                // response is then skipped or left empty.
                var training = await _context.Trainings.Where(q => q.UserId == parentId && q.Id == id && q.Category == type)
                                     .Include(q => q.TrainingCategories)
                                         .ThenInclude(q => q.Category)
                                     .Include(q => q.Reminder)
                                         .ThenInclude(q => q.ReminderSettings)
                                     .Include(q => q.LocationTrainings)
                                         .ThenInclude(q => q.Location)
                                     .Include(q => q.DepartmentTrainings)
                                         .ThenInclude(q => q.Department)
                                     .Include(q => q.UserTrainings)
                                         .ThenInclude(q => q.User)
                                     .Include(q => q.TeamTrainings)
                                         .ThenInclude(q => q.Team)
                                     .Include(q => q.Modules)
                                        .ThenInclude(q => q.EmbedLinks)
                                     .Include(q => q.Modules)
                                        .ThenInclude(q => q.ContentAttachments)
                                     .Include(q => q.Modules)
                                        .ThenInclude(q => q.ModuleAssessment)
                                            .ThenInclude(q => q.AssessmentSetting)
                                     .Include(q => q.Modules)
                                        .ThenInclude(q => q.ModuleAssessment)
                                            .ThenInclude(q => q.AssessmentQuestions.OrderBy(aq => aq.CreatedAt))
                                            .ThenInclude(q => q.QuestionAnswers)
                                     .FirstOrDefaultAsync();
                // A null result here covers a wrong id, a wrong category and a training owned by
                // another parent alike.
                if (training == null)
                {
                    return ApiResult.ResponseNotFound("No training found on the server!");
                }
                // The mapper sets the base fields. For the two handled initiated types, the code
                // below then overwrites `Modules`, and possibly `MainAttachment`, with hand-built
                // values.
                var trainingResponse = _mapper.Map<TrainingFullDetailResponse>(training);
                // If `TrainingCategories` is null, `CategoryIds` becomes null rather than an empty
                // list.
                trainingResponse.CategoryIds = training.TrainingCategories?
                        .Where(tc => !tc.IsDeleted && tc.CategoryId != default) // Exclude empty categories
                        .Select(tc => tc.CategoryId) // Extract CategoryIds
                        .ToList(); // Convert to List
                // For a created training, every loaded module becomes one response module,
                // including its title, index and main content.
                if (training.InitiatedType == Shared.Enums.Training.TrainingInitiatedTypeEnum.Created)
                {
                    var modules = new List<ViewFullTrainingDetailModuleListResponse>();
                    if (training.Modules != null)
                    {
                        foreach (var module in training.Modules)
                        {
                            var newModule = new ViewFullTrainingDetailModuleListResponse();
                            newModule.Id = module.Id;
                            newModule.Title = module.Title;
                            newModule.Index = module.Index;
                            newModule.MainContent = module.MainContent;
                            newModule.CanCopy = module.CanCopy;
                            newModule.CanReadAloud = module.CanReadAloud;
                            newModule.HasWatermark = module.HasWatermark;
                            // `Attachments` is assigned only when the module has at least one
                            // attachment. A module without attachments keeps the default value of
                            // a new response object.
                            if (module.ContentAttachments != null && module.ContentAttachments.Count > 0)
                            {
                                List<TrainingDetailAttachmentResponse> attachmentLists = new List<TrainingDetailAttachmentResponse>();
                                foreach (var item in module.ContentAttachments)
                                {
                                    var newAttachment = new TrainingDetailAttachmentResponse();
                                    newAttachment.Id = item.Id;
                                    newAttachment.ContentFileName = item.ContentFileName;
                                    newAttachment.ExtensionType = item.ExtensionType; 
                                    newAttachment.Size = item.Size;
                                    newAttachment.IsMainContentAttachment = item.IsMainContentAttachment;  
                                    newAttachment.CanDownload = item.CanDownload;
                                    newAttachment.CanPrint = item.CanPrint;
                                    if (!string.IsNullOrWhiteSpace(item.ContentPath))
                                    {
                                        // One storage call is made per attachment, awaited one
                                        // after another, so a module with 5 attachments makes 5
                                        // sequential calls. Only status 200 sets `FileUrl`. On any
                                        // other status the attachment is still returned, just
                                        // without a URL. Blank paths skip the call entirely.
                                        var response = await _fileStorage.GetFileUrlAsync(item.ContentPath, 30);
                                        if (response.Status == 200)
                                        {
                                            newAttachment.FileUrl = response.Location;
                                        }

                                    }
                                    // A main-content attachment is placed on the training-level
                                    // `MainAttachment`, not in the module's list. Because this
                                    // assignment is repeated for every flagged attachment across
                                    // all modules, the last one processed wins.
                                    if (newAttachment.IsMainContentAttachment == true)
                                    {
                                        trainingResponse.MainAttachment = newAttachment;
                                    }
                                    else
                                    {
                                        attachmentLists.Add(newAttachment);
                                    }
                                }
                                newModule.Attachments = attachmentLists;
                            }
                            // Embed link ids are sent as strings. As with attachments, the list is
                            // assigned only when at least one link exists.
                            if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                            {
                                List<DetailResponseModuleEmbedLinks> embedLinks = new List<DetailResponseModuleEmbedLinks>();
                                foreach (var item in module.EmbedLinks)
                                {
                                    embedLinks.Add(new DetailResponseModuleEmbedLinks()
                                    {
                                        Id = item.Id.ToString(),
                                        Link = item.Link,
                                        Title = item.Title
                                    });
                                }
                                newModule.EmbedLinks = embedLinks;
                            }
                            // Modules without an assessment leave `Assessment` at its default.
                            if (module.ModuleAssessment != null)
                            {
                                var assessment = module.ModuleAssessment;
                                var newAssessment = new TrainingDetailModuleAssessment();
                                newAssessment.Id = assessment.Id.ToString();
                                newAssessment.Title = assessment.Title;
                                // Without a settings row, `TotalScore`, `MaxAttemptCount`,
                                // `IsRetakeEnabled`, `PassingPercentage` and `IsShuffle` keep
                                // their type defaults.
                                if (assessment.AssessmentSetting != null)
                                {
                                    newAssessment.TotalScore = assessment.AssessmentSetting.TotalScore;
                                    newAssessment.MaxAttemptCount = assessment.AssessmentSetting.MaxAttemptCount;
                                    newAssessment.IsRetakeEnabled = assessment.AssessmentSetting.IsRetakeEnabled;
                                    newAssessment.PassingPercentage = assessment.AssessmentSetting.PassingPercentage;
                                    newAssessment.IsShuffle = assessment.AssessmentSetting.IsShuffle;
                                }
                                List<TrainingDetailAssessmentQuestionResponse> questionList = new List<TrainingDetailAssessmentQuestionResponse>();
                                // Questions keep the `CreatedAt` order set by the include. `Index`
                                // is copied but not used to reorder them.
                                foreach (var question in assessment.AssessmentQuestions)
                                {
                                    var newQuestion = new TrainingDetailAssessmentQuestionResponse();
                                    newQuestion.Id = question.Id.ToString();
                                    newQuestion.Title = question.Title;
                                    newQuestion.Index = question.Index;
                                    // The stored `CorrectAnswer` value is turned into the list of
                                    // accepted answer labels by `DeserializeCorrectAnswers`.
                                    newQuestion.AcceptedAnswerLabels = DeserializeCorrectAnswers(question.CorrectAnswer);
                                    newQuestion.QuestionType = question.QuestionType;
                                    newQuestion.Score = question.Score;
                                    var answers = new List<TrainingDetailAssessmentQuestionAnswerResponse>();
                                    // Answers are sorted in memory because the query loads them
                                    // unordered. For example, answers with Index 2, 0, 1 are
                                    // emitted as 0, 1, 2.
                                    foreach (var answer in question.QuestionAnswers.OrderBy(q => q.Index).ToList())
                                    {
                                        var newAnswer = new TrainingDetailAssessmentQuestionAnswerResponse();
                                        newAnswer.Id = answer.Id.ToString();
                                        newAnswer.Title = answer.Title;
                                        newAnswer.Label = answer.Label;
                                        newAnswer.Index = answer.Index;
                                        answers.Add(newAnswer);
                                    }
                                    newQuestion.Answers = answers;
                                    questionList.Add(newQuestion);
                                }
                                newAssessment.Questions = questionList;
                                newModule.Assessment = newAssessment;
                            }
                            modules.Add(newModule);
                        }
                    }

                    // Modules are sorted by `Index` after building, so database order does not
                    // matter. For example, modules with Index 3, 1, 2 are returned as 1, 2, 3.
                    trainingResponse.Modules = modules.OrderBy(q => q.Index).ToList();

                }
                // An uploaded training is shown as a single module built from the first loaded
                // module. Any further modules are ignored. If there are no modules,
                // `trainingResponse.Modules` is left as the mapper set it.
                if (training.InitiatedType == Shared.Enums.Training.TrainingInitiatedTypeEnum.Uploaded)
                {
                    var module = training.Modules?.FirstOrDefault();
                    if (module != null)
                    {
                        var modules = new List<ViewFullTrainingDetailModuleListResponse>();
                        // Unlike the created path, `Title`, `Index` and `MainContent` are not
                        // copied here. Only the flags, attachments, links and assessment carry
                        // over.
                        var newModule = new ViewFullTrainingDetailModuleListResponse();
                        newModule.Id = module.Id;
                        newModule.CanCopy = module.CanCopy;
                        newModule.CanReadAloud = module.CanReadAloud;
                        newModule.HasWatermark = module.HasWatermark;
                        if (module.ContentAttachments != null && module.ContentAttachments.Count > 0)
                        {
                            List<TrainingDetailAttachmentResponse> attachmentLists = new List<TrainingDetailAttachmentResponse>();
                            foreach (var item in module.ContentAttachments)
                            {
                                var newAttachment = new TrainingDetailAttachmentResponse();
                                newAttachment.Id = item.Id;
                                newAttachment.ContentFileName = item.ContentFileName;
                                newAttachment.ExtensionType = item.ExtensionType; 
                                newAttachment.Size = item.Size;
                                newAttachment.IsMainContentAttachment = item.IsMainContentAttachment;
                                newAttachment.CanDownload = item.CanDownload;
                                newAttachment.CanPrint = item.CanPrint;
                                if (!string.IsNullOrWhiteSpace(item.ContentPath))
                                {
                                    // Each attachment path costs one awaited storage call. A
                                    // non-200 status leaves `FileUrl` unset but keeps the
                                    // attachment.
                                    var response = await _fileStorage.GetFileUrlAsync(item.ContentPath, 30);
                                    if (response.Status == 200)
                                    {
                                        newAttachment.FileUrl = response.Location;
                                    }
                                }
                                // The main-content attachment is lifted to
                                // `trainingResponse.MainAttachment` instead of staying in the
                                // module's list.
                                if (newAttachment.IsMainContentAttachment == true)
                                {
                                    trainingResponse.MainAttachment = newAttachment;
                                }
                                else
                                {
                                    attachmentLists.Add(newAttachment);
                                }
                            }

                            newModule.Attachments = attachmentLists;
                        }
                        if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                        {
                            List<DetailResponseModuleEmbedLinks> embedLinks = new List<DetailResponseModuleEmbedLinks>();
                            foreach (var item in module.EmbedLinks)
                            {
                                embedLinks.Add(new DetailResponseModuleEmbedLinks()
                                {
                                    Id = item.Id.ToString(),
                                    Link = item.Link,
                                    Title = item.Title
                                });
                            }
                            newModule.EmbedLinks = embedLinks;
                        }
                        if (module.ModuleAssessment != null)
                        {
                            var assessment = module.ModuleAssessment;
                            var newAssessment = new TrainingDetailModuleAssessment();
                            newAssessment.Id = assessment.Id.ToString();
                            newAssessment.Title = assessment.Title;
                            if (assessment.AssessmentSetting != null)
                            {
                                newAssessment.TotalScore = assessment.AssessmentSetting.TotalScore;
                                newAssessment.MaxAttemptCount = assessment.AssessmentSetting.MaxAttemptCount;
                                newAssessment.IsRetakeEnabled = assessment.AssessmentSetting.IsRetakeEnabled;
                                newAssessment.PassingPercentage = assessment.AssessmentSetting.PassingPercentage;
                                newAssessment.IsShuffle = assessment.AssessmentSetting.IsShuffle;
                            }
                            List<TrainingDetailAssessmentQuestionResponse> questionList = new List<TrainingDetailAssessmentQuestionResponse>();
                            // Same question conversion as the created path. Questions follow the
                            // include's `CreatedAt` order.
                            foreach (var question in assessment.AssessmentQuestions)
                            {
                                var newQuestion = new TrainingDetailAssessmentQuestionResponse();
                                newQuestion.Id = question.Id.ToString();
                                newQuestion.Title = question.Title;
                                newQuestion.Index = question.Index;
                                newQuestion.AcceptedAnswerLabels = DeserializeCorrectAnswers(question.CorrectAnswer);
                                newQuestion.QuestionType = question.QuestionType;
                                newQuestion.Score = question.Score;
                                var answers = new List<TrainingDetailAssessmentQuestionAnswerResponse>();
                                // Answers are sorted by `Index` here because the include did not
                                // order them.
                                foreach (var answer in question.QuestionAnswers.OrderBy(q => q.Index).ToList())
                                {
                                    var newAnswer = new TrainingDetailAssessmentQuestionAnswerResponse();
                                    newAnswer.Id = answer.Id.ToString();
                                    newAnswer.Title = answer.Title;
                                    newAnswer.Label = answer.Label;
                                    newAnswer.Index = answer.Index;
                                    answers.Add(newAnswer);
                                }
                                newQuestion.Answers = answers;
                                questionList.Add(newQuestion);
                            }
                            newAssessment.Questions = questionList;
                            newModule.Assessment = newAssessment;
                        }
                        modules.Add(newModule);

                        // With one module in the list, this sort leaves it unchanged. It only
                        // matches the shape of the created path.
                        trainingResponse.Modules = modules.OrderBy(q => q.Index).ToList();

                    }
                }

                // The cover image URL is requested whatever the initiated type. On a non-200
                // status, `CoverImage` keeps the value the mapper put there.
                var response2 = await _fileStorage.GetFileUrlAsync(training.CoverImage, 30);
                if (response2.Status == 200)
                {
                    trainingResponse.CoverImage = response2.Location; 
                }
                if (trainingResponse.CreatedAt != null)
                {
                    // The mapped `CreatedAt` string is parsed with `DateTime.Parse` under the
                    // current culture, shifted into the user's timezone, and re-emitted with only
                    // the user's date format. Any time-of-day part is dropped unless that format
                    // includes it. A string that cannot be parsed throws, and the catch block
                    // below handles it.
                    trainingResponse.CreatedAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(trainingResponse.CreatedAt), userTimezone).ToString(userDateFormat); 
                }
                return ApiResult.ResponseSuccess(trainingResponse);
                #endregion

            }
            catch (Exception ex)
            {
                // The log entry records the training id and category type so failing requests can
                // be matched to their input.
                _logger.LogError(ex, "GetTrainingByIdForEditScenarioAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, ex.Message);
                // The caller receives the inner exception's message when there is one, otherwise
                // the outer message. Database errors wrapped by EF Core therefore surface their
                // underlying cause.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);

            }
        }
        #endregion


    }
}
