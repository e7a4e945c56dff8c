using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using OneOf;
using elralin.Domain.Entities.BranchAggregate;
using elralin.Domain.Entities.NotificationAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Application.Dtos.AdminDtos.TrainingDtos;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Requests.AdminRequests.NotificationRequests;
using elralin.Shared.Result;
using elralin.Shared.Constant.Errors.Common;
using elralin.Shared.Constant.Errors.Domains.SuperAdminErrors.EventErrors;
using elralin.Shared.Constant.Errors.Domains.SuperAdminErrors.TrainingErrors;
using elralin.Shared.Constant.Success.Domains.SuperAdminSuccess.Trainings;
using elralin.Shared.Constructors;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.Profile;
using elralin.Application.Constants.NotificationConstants;
using elralin.Infrastructure.CloudStorage;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        #region Training

        public async Task<ApiResult> RecoverTrainingAsync(Guid id, TrainingCategoryEnum type)
        {
            try
            {
                #region INFORMATION EXTRACTION

                var userInfo = _currentUser.GetCurrentUser();

                var validateUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (validateUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                #endregion

                var training = await _context.Trainings 
                    .Where(q => q.UserId == parentId && q.Id == id && q.Category == type) 
                    .FirstOrDefaultAsync();

                if (training is null)
                {
                    return ApiResult.ResponseNotFound("No training found on the server!");
                }

                if (training.IsDeleted == false)
                {
                    return ApiResult.ResponseConflict("The training has already been recovered.");
                }

                training.IsDeleted = false;

                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess(string.Concat("You have successfully recovered the training '", training.Title, "'!"));
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "RecoverTrainingAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }


        #endregion

       

        #region Training PROGRESS

        public async Task<ApiResult<PagedResult<TrainingProgressListResponse>>> GetProgressRecordsAsync(GetAllTrainingProgressRequest request, Guid id, TrainingCategoryEnum type)
        {
            try
            {
                var filters = new Dictionary<string, Func<TrainingProgress, bool>>()
                {
                    {
                        nameof(GetAllTrainingProgressRequest.SearchTerm),
                        query => string.IsNullOrWhiteSpace(request.SearchTerm) || query.EmployeeName.Contains(request.SearchTerm) || query.Role.Contains(request.SearchTerm)
                    },
                    {
                        nameof(GetAllTrainingProgressRequest.Completed),
                        query => request.Completed == true && query.CompletedModules == query.TotalModules || request.Completed == false && query.CompletedModules != query.TotalModules || request.Completed == null
                    },
                    {
                        nameof(GetAllTrainingProgressRequest.ShowDeleted),
                        query => request.ShowDeleted == false && query.IsDeleted == false || request.ShowDeleted == true && query.IsDeleted == true
                    }
                };

                #region INFORMATION EXTRACTION
                var userInfo = _currentUser.GetCurrentUser();

                var validateUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (validateUser is null)
                {
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseUnauthorized(UserResponses.UserSession);
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                #endregion

             
                var trainingProgressQuery = _context.TrainingProgresses.Where(query => query.TrainingId == id && query.Type == (int)type);

                var assignedUsersIds = await _context.Assignments
                    .Where(a => a.UserId == parentId && (a.TrainingId == id && a.Type.Value == (int)type || a.IsAssignedAllTrainings))
                    .Select(a => a.AssignedUserId)
                    .ToListAsync();


                var unassignedUsersWithProgress = await _context.Users
                    .Where(u => !assignedUsersIds.Contains(u.Id) && trainingProgressQuery.Any(tp => tp.UserId == u.Id))
                    .ToListAsync();

                if (unassignedUsersWithProgress.Any())
                {
                    var definition = await _context.TrainingDefinitions
                        .Where(td => td.TrainingId == id && (int)td.Category == (int)type)
                        .Select(td => td.Definition)
                        .FirstOrDefaultAsync();

                    if (!string.IsNullOrEmpty(definition))
                    {
                        var modules = await _context.TrainingModules
                            .Where(tm => tm.TrainingId == id)
                            .Select(tm => tm.ModuleNumber)
                            .ToListAsync();

                        var role = await _context.Roles
                            .Where(r => r.Id == userInfo.RoleId)
                            .Select(r => r.RoleName)
                            .FirstOrDefaultAsync();

                        var title = $"{role} - {userInfo.FirstName + ' ' + userInfo.LastName} has completed the training module '{definition}'";

                        var notificationExists = await _context.BrowserNotifications
                            .Where(bn => bn.NotificationUserId == parentId)
                            .ToListAsync();

                        var notificationExistsByTitle = notificationExists
                            .Where(bn => bn.Title.Equals(title, StringComparison.OrdinalIgnoreCase))
                            .ToList();

                        var notificationsToAdd = new List<BrowserNotification>();

                        foreach (var user in unassignedUsersWithProgress)
                        {
                            var userProgress = await trainingProgressQuery
                                .Where(tp => tp.UserId == user.Id)
                                .FirstOrDefaultAsync();

                            if (userProgress != null)
                            {
                                var notificationExistReadStatus = notificationExistsByTitle
                                    .Any(bn => bn.Title.Equals(title, StringComparison.OrdinalIgnoreCase) && bn.IsRead);

                                if (userProgress.CompletedModules == modules.Count() &&
                                    !userProgress.IsUnassignedTrainingNotified ||
                                    notificationExistReadStatus)
                                {
                                    notificationsToAdd.Add(new BrowserNotification
                                    {
                                        Title = title,
                                        Description = string.Empty,
                                        NotificationUserId = parentId,
                                        NotificationType = NotificationTypeEnum.TrainingReport
                                    });

                                    userProgress.IsUnassignedTrainingNotified = true;
                                }
                            }
                        }

                        if (notificationsToAdd.Any())
                        {
                            _context.BrowserNotifications.AddRange(notificationsToAdd);
                            _context.TrainingProgresses.UpdateRange(trainingProgressQuery);
                            await _context.SaveChangesAsync();
                        }
                    }
                }


                var progressResults = await trainingProgressQuery
                    .OrderBy(request.OrderColumn, request.OrderType == OrderColumnEnum.Descending)
                    .ApplyFilters(filters)
                .ApplyPagination(request.PageNumber, request.PageSize)
                .ToListAsync();

                var progressRecords = _mapper.Map<IEnumerable<TrainingProgressListResponse>>(progressResults);

                var result = new PagedResult<TrainingProgressListResponse>()
                {
                    PageNumber = request.PageNumber,
                    NumberOfPages = request.PageSize,
                    Records = progressRecords
                };

                return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseSuccess(
                    result,
                    string.Concat(ResponseMessages.RecordFound, " with ", result.Records.Count(), " number of records.")
                );
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "GetProgressRecordsAsync failed for {Id}, Type {Type}: {Message}", id, type, ex.Message);
                return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        #endregion

        #region Training ASSESSMENTS

        public async Task<ApiResult<PagedResult<TrainingAssessmentListResponse>>> GetAssessmentsAsync(GetAllTrainingAssessmentRequest request, Guid id, TrainingCategoryEnum type)
        {
            try
            {
                var filters = new Dictionary<string, Func<Assessment, bool>>()
                {
                    {
                        nameof(GetAllTrainingAssessmentRequest.SearchTerm),
                        query => string.IsNullOrWhiteSpace(request.SearchTerm) || query.Title.Contains(request.SearchTerm)
                    },
                    {
                        nameof(GetAllTrainingAssessmentRequest.ShowDeleted),
                        query => request.ShowDeleted == false && query.IsDeleted == false || request.ShowDeleted == true && query.IsDeleted == true
                    }
                };

                #region INFORMATION EXTRACTION

                var userInfo = _currentUser.GetCurrentUser();

                var validateUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (validateUser is null)
                {
                    return ApiResult<PagedResult<TrainingAssessmentListResponse>>.ResponseUnauthorized(UserResponses.UserSession);
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                #endregion

                var assessmentResults = await _context.Assessments
                    .Where(query => query.UserId == userInfo.Id && query.TrainingModule.TrainingData.Id == id)
                    .Select(query => new TrainingAssessmentListResponse
                    {
                        Id = query.Id,
                        Index = query.TrainingModule.ModuleNumber,
                        Title = query.Title,
                        PublishDate = query.PublishDate,
                        EndDate = query.EndDate,
                        DurationTimeInHour = query.DurationTimeInHour,
                    })
                    .OrderBy(request.OrderColumn, request.OrderType == OrderColumnEnum.Descending)
                    .ApplyFilters(filters)
                    .ApplyPagination(request.PageNumber, request.PageSize)
                    .ToListAsync();

                var result = new PagedResult<TrainingAssessmentListResponse>()
                {
                    PageNumber = request.PageNumber,
                    NumberOfPages = request.PageSize,
                    Records = assessmentResults
                };

                return ApiResult<PagedResult<TrainingAssessmentListResponse>>.ResponseSuccess(
                    result,
                    string.Concat(ResponseMessages.RecordFound, " with ", result.Records.Count(), " number of records.")
                );
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "GetAssessmentsAsync failed for {Id}, Type {Type}: {Message}", id, type, ex.Message);
                return ApiResult<PagedResult<TrainingAssessmentListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>> GetAssessmentsWithVersionAsync(GetAllTrainingAssessmentRequest request, Guid id, TrainingCategoryEnum type)
        {
            try
            {
                var filters = new Dictionary<string, Func<Assessment, bool>>
                {
                    {
                        nameof(GetAllTrainingAssessmentRequest.SearchTerm),
                        query => string.IsNullOrWhiteSpace(request.SearchTerm) || query.Title.Contains(request.SearchTerm)
                    },
                    {
                        nameof(GetAllTrainingAssessmentRequest.ShowDeleted),
                        query => request.ShowDeleted == false && query.IsDeleted == false || request.ShowDeleted == true && query.IsDeleted == true
                    }
                };

                #region INFORMATION EXTRACTION
                var userInfo = _currentUser.GetCurrentUser();

                var validateUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (validateUser is null)
                {
                    return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseUnauthorized(UserResponses.UserSession);
                }
                #endregion

                var assessmentsFound = await _context.Assessments
                    .Where(query => query.UserId == userInfo.Id && query.TrainingModule.TrainingData.Id == id)
                    .OrderBy(request.OrderColumn, request.OrderType == OrderColumnEnum.Descending)
                    .ApplyFilters(filters)
                    .ApplyPagination(request.PageNumber, request.PageSize)
                    .ToListAsync();

                var assessmentResults = _mapper.Map<IEnumerable<TrainingAssessmentListWithVersionResponse>>(assessmentsFound);

                var assessmentsWithVersionNumber = assessmentResults.Select((query, index) =>
                {
                    query.Index = (request.PageNumber > 1 ? (index + 1) + (request.PageNumber - 1) * request.PageSize : (index + 1)).ToString();
                    return query;
                }).ToList();

                var result = new PagedResult<TrainingAssessmentListWithVersionResponse>()
                {
                    PageNumber = request.PageNumber,
                    NumberOfPages = request.PageSize,
                    Records = assessmentsWithVersionNumber
                };

                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseSuccess(
                    result,
                    string.Concat(ResponseMessages.RecordFound, " with ", result.Records.Count(), " number of records.")
                );
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "GetAssessmentsWithVersionAsync failed for {Id}, Type {Type}: {Message}", id, type, ex.Message);
                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        #endregion

       

        #region COUNTERS

        public async Task<ApiResult<CountersResponse>> GetCountersAsync()
        {
            try
            {
                #region INFORMATION EXTRACTION

                var userInfo = _currentUser.GetCurrentUser();

                var validateUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (validateUser is null)
                {
                    return ApiResult<CountersResponse>.ResponseUnauthorized(UserResponses.UserSession);
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                #endregion

                var counters = new CountersResponse();

                return ApiResult<CountersResponse>.ResponseSuccess(counters, ResponseMessages.UserCounters);
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "GetCountersAsync failed: {Message}", ex.Message);
                return ApiResult<CountersResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        #endregion

        #region HELPERS

        private async Task UpdateAttachment(ICollection<UpdateContentAttachmentRequest> attachments)
        {
            foreach (var attachment in attachments)
            {
                var attachmentToUpdate = await _context.ContentAttachments.Where(q => q.Id == Guid.Parse(attachment.Id)).FirstOrDefaultAsync();
                if (attachmentToUpdate is not null)
                {
                    attachmentToUpdate.ContentFileName = attachment.ContentFileName;
                    attachmentToUpdate.ExtensionType = attachment.ExtensionType;
                    attachmentToUpdate.Size = attachment.Size;
                    attachmentToUpdate.CanPrint = attachment.CanPrint;
                    attachmentToUpdate.CanDownload = attachment.CanDownload;

                    _context.ContentAttachments.Update(attachmentToUpdate);
                }
            }

            await _context.SaveChangesAsync();
        }

        private async Task UpdateEmbedLinks(ICollection<UpdateModuleEmbedLinks> embedLinks)
        {
            foreach (var embedLink in embedLinks)
            {
                var embedLinkToUpdate = await _context.EmbedLinks.Where(q => q.Id == Guid.Parse(embedLink.Id)).FirstOrDefaultAsync();
                if (embedLinkToUpdate is not null)
                {
                    embedLinkToUpdate.Title = embedLink.Title;
                    embedLinkToUpdate.Link = embedLink.Link;

                    _context.EmbedLinks.Update(embedLinkToUpdate);
                }
            }

            await _context.SaveChangesAsync();
        }

        private async Task<ApiResult> AddContentAttachmentAsync(Guid moduleId, string attachmentBasePath, string? contentFileBase64, string? contentFileName, string? size, string? extensionType, bool canPrint, bool canDownload, bool isMainContentAttachment = false, bool failOnUploadError = true)
        {
            var newAttachment = new ContentAttachment
            {
                TrainingModuleId = moduleId,
                ContentFileName = contentFileName,
                Size = size,
                ExtensionType = extensionType,
                CanPrint = canPrint,
                CanDownload = canDownload,
                IsMainContentAttachment = isMainContentAttachment
            };

            if (!string.IsNullOrEmpty(contentFileBase64))
            {
                var uniqueFileName = $"{Guid.NewGuid()}_{Path.GetFileName(contentFileName ?? "file")}";
                string attachmentFullPath = Path.Combine(attachmentBasePath, uniqueFileName);
                var fileStoreResult = await _fileStorage.UploadBase64FileAsync(contentFileBase64, attachmentFullPath);

                if (fileStoreResult.Status == 200)
                {
                    newAttachment.ContentPath = attachmentFullPath;
                }
                else
                {
                    if (failOnUploadError)
                    {
                        return ApiResult.ResponseBadRequest("Failed to upload content attachment, Please try again!");
                    }
                }
            }

            _context.ContentAttachments.Add(newAttachment);
            return null;
        }

        private async Task CreateAttachment(ICollection<UpdateContentAttachmentRequest> attachments, Guid contentId)
            {
            string attachmentBasePath = _configuration["FilePaths:TrainingAttachmentPath"];

            foreach (var attachment in attachments)
            {
                var uniqueFileName = $"{Guid.NewGuid()}_{Path.GetFileName(attachment.ContentFileName)}";
                string attachmentFullPath = Path.Combine(attachmentBasePath, uniqueFileName);

                var fileStoreResult = await _fileStorage.UploadBase64FileAsync(attachment.ContentFileBase64, attachmentFullPath);

                var newAttachment = new ContentAttachment
                {
                    ContentFileName = attachment.ContentFileName,
                    ExtensionType = attachment.ExtensionType,
                    Size = attachment.Size,
                    CanPrint = attachment.CanPrint,
                    CanDownload = attachment.CanDownload
                };

                if (fileStoreResult.Status == 200)
                {
                    newAttachment.ContentPath = attachmentFullPath;
                }

                newAttachment.TrainingModuleId = contentId;
                _context.ContentAttachments.Add(newAttachment);
            }

            await _context.SaveChangesAsync();
        }

        private async Task CreateEmbedLinks(ICollection<UpdateModuleEmbedLinks> embedLinks, Guid contentId)
        {
            foreach (var embedLink in embedLinks)
            {
                var newEmbedLink = new EmbedLink
                {
                    Title = embedLink.Title,
                    Link = embedLink.Link,
                };
                newEmbedLink.TrainingModuleId = contentId;
                _context.EmbedLinks.Add(newEmbedLink);
            }

            await _context.SaveChangesAsync();
        }

        private async Task UpdateAssessments(UpdateModuleAssessment assessment)
        {
            var assessmentData = await _context.Assessments.Where(query => query.Id == Guid.Parse(assessment.Id)).FirstOrDefaultAsync();
            var assessmentSettings = await _context.AssessmentSettings.Where(query => query.AssessmentId == Guid.Parse(assessment.Id)).FirstOrDefaultAsync();

            if (assessmentData is not null)
            {
                assessmentData.Title = assessment.Title;
                assessmentSettings.IsRetakeEnabled = assessment.IsRetakeEnabled;
                assessmentSettings.RetakeDelay = assessment.RetakeDelay;
                assessmentSettings.MaxAttemptCount = assessment.MaxAttemptCount;
                assessmentSettings.PassingPercentage = assessment.PassingPercentage;
                assessmentSettings.TotalScore = assessment.Questions?.Sum(q => q.Score.HasValue ? q.Score.Value : 0) ?? 0;
                assessmentSettings.IsShuffle = assessment.IsShuffle;

                _context.Assessments.Update(assessmentData);
                _context.AssessmentSettings.Update(assessmentSettings);

                await _context.SaveChangesAsync();
            }
        }

        private async Task UpdateUploadedAssessments(UpdateModuleAssessment assessment)
        {
            await UpdateAssessments(assessment);
        }


        private async Task CreateAssessments(UpdateModuleAssessment assessment, Guid moduleId, Guid parentId, Guid currentUserId)
        {
            var newAssessment = new Assessment
            {
                UserId = parentId,
                CreatedById = currentUserId,
                Title = assessment.Title ?? string.Empty,
                TrainingModuleId = moduleId,
                AssessmentType = AssessmentTypeEnum.Internal
            };
            _context.Assessments.Add(newAssessment);

            var newAssessmentSetting = new AssessmentSetting
            {
                AssessmentId = newAssessment.Id,
                IsRetakeEnabled = assessment.IsRetakeEnabled ?? false,
                RetakeDelay = assessment.RetakeDelay ?? string.Empty,
                MaxAttemptCount = assessment.MaxAttemptCount ?? 0,
                PassingPercentage = assessment.PassingPercentage ?? 0,
                TotalScore = assessment.Questions?.Sum(q => q.Score ?? 0) ?? 0,
                IsShuffle = assessment.IsShuffle
            };
            _context.AssessmentSettings.Add(newAssessmentSetting);

            await _context.SaveChangesAsync();

            if (assessment.Questions != null && assessment.Questions.Count > 0) 
            { 
                foreach (var question in assessment.Questions)
                {
                    var newAssessmentQuestion = new AssessmentQuestion
                    {
                        AssessmentId = newAssessment.Id,
                        Title = question.Title ?? string.Empty,
                        CorrectAnswer = SerializeCorrectAnswers(question.AcceptedAnswerLabels),
                        Score = question.Score ?? 0,
                        Index = question.Index ?? 0,
                        QuestionType = question.QuestionType ?? 0
                    };
                    _context.AssessmentQuestions.Add(newAssessmentQuestion);

                    if (question.Answers != null && question.Answers.Count > 0) 
                    { 
                        foreach (var answer in question.Answers)
                        {
                             var newQuestionAnswer = new QuestionAnswer
                             {
                                 AssessmentQuestionId = newAssessmentQuestion.Id,
                                 Title = !string.IsNullOrWhiteSpace(answer.Title) ? answer.Title : string.Empty,
                                 Label = answer.Label ?? string.Empty
                             };
                            _context.QuestionAnswers.Add(newQuestionAnswer);
                        }
                    }

                    await _context.SaveChangesAsync();
                }
            }

            await _context.SaveChangesAsync();
        }

        private async Task<ApiResult> CreateAssessmentsFromModuleAssessmentAsync(ModuleAssessment assessment, Guid moduleId, Guid parentId, Guid currentUserId)
        {
            if (assessment.Questions != null && assessment.Questions.Count > 0)
            {
                foreach (var question in assessment.Questions.OrderBy(q => q.Index).ToList())
                {
                    var answerLabels = question.Answers?.Select(a => a.Label).Where(l => !string.IsNullOrWhiteSpace(l)).ToList() ?? new List<string>();

                    if (question.QuestionType == QuestionTypeEnum.MultiOptions)
                    {
                        var (isValid, error) = ValidateMultiOptionsQuestion(question.AcceptedAnswerLabels, answerLabels, question.Title);
                        if (!isValid) return ApiResult.ResponseBadRequest(error);
                    }

                    if (question.QuestionType == QuestionTypeEnum.MultiCorrectOptions)
                    {
                        var (isValid, error) = ValidateMultiCorrectOptionsQuestion(question.AcceptedAnswerLabels, answerLabels, question.Title);
                        if (!isValid) return ApiResult.ResponseBadRequest(error);
                    }
                }
            }

            var updateRequest = MapModuleAssessmentToUpdate(assessment);
            await CreateAssessments(updateRequest, moduleId, parentId, currentUserId);
            return null;
        }

        #endregion
    }
}
