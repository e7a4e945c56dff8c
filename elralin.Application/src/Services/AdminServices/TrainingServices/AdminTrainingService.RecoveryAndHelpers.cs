/*
 * Restores a soft-deleted training and provides private helpers that save module content:
 * attachments, embed links and assessments. RecoverTrainingAsync finds the current user and that
 * user's parent id. It loads the training that the parent id owns and clears its deleted flag. The
 * helpers share the injected _context. Most of them save their own changes, but
 * AddContentAttachmentAsync only adds the entity, so its caller must save. To build an assessment,
 * CreateAssessmentsFromModuleAssessmentAsync validates the questions, maps them to an update
 * request, and hands that request to CreateAssessments, which writes the assessment, its settings,
 * its questions and their answers.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using OneOf;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Shared.Result;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.Profile;
using elralin.Infrastructure.CloudStorage;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        #region Training

        /// <summary>
        /// Returns Unauthorized when the session user is not in Users and NotFound when no training
        /// matches the id, category and owner. It returns Conflict when the training is not deleted
        /// and success otherwise. Any exception is logged and reported as a server error.
        /// </summary>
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
                // The lookup below filters on the id returned here, not on the caller's own id, so
                // a training is found only when it belongs to this parent.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                #endregion

                // All three conditions must match, so a correct id with a different category gives
                // NotFound rather than a recovery.
                var training = await _context.Trainings 
                    .Where(q => q.UserId == parentId && q.Id == id && q.Category == type) 
                    .FirstOrDefaultAsync();

                if (training is null)
                {
                    return ApiResult.ResponseNotFound("No training found on the server!");
                }

                // A training that is already active is reported as a conflict and nothing is
                // saved.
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
                // The client gets the inner exception's message when there is one, such as the
                // database error inside a save failure, and the outer message otherwise.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }


        #endregion

       

        #region Training PROGRESS


        #endregion

        #region Training ASSESSMENTS



        #endregion

       

        #region COUNTERS


        #endregion

        #region HELPERS

        /// <summary>
        /// Each request id is parsed with Guid.Parse, so a malformed id throws before the final
        /// save. Ids that match no row are skipped without error. One SaveChangesAsync at the end
        /// commits every staged update together.
        /// </summary>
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

                    // The entity is already tracked from the query above, and Update marks all of
                    // its properties as modified for the coming save.
                    _context.ContentAttachments.Update(attachmentToUpdate);
                }
            }

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Uses the same pattern as UpdateAttachment: ids are parsed and looked up one by one,
        /// unmatched ids are skipped, only Title and Link change, and one save commits them all.
        /// </summary>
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

        /// <summary>
        /// Adds a new attachment to the context without saving it. Returns null when it succeeds.
        /// It returns a BadRequest result only when the upload fails and failOnUploadError is true.
        /// When failOnUploadError is false, a failed upload still adds the record, with no
        /// ContentPath. When contentFileBase64 is empty, nothing is uploaded and only the metadata
        /// is added.
        /// </summary>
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
                // For example, the name "docs/report.pdf" becomes "<new guid>_report.pdf":
                // Path.GetFileName drops the folder part, and a null name falls back to "file".
                var uniqueFileName = $"{Guid.NewGuid()}_{Path.GetFileName(contentFileName ?? "file")}";
                string attachmentFullPath = Path.Combine(attachmentBasePath, uniqueFileName);
                var fileStoreResult = await _fileStorage.UploadBase64FileAsync(contentFileBase64, attachmentFullPath);

                // Only a status of exactly 200 counts as a successful upload and records the
                // stored path.
                if (fileStoreResult.Status == 200)
                {
                    newAttachment.ContentPath = attachmentFullPath;
                }
                else
                {
                    if (failOnUploadError)
                    {
                        // Returning here means nothing is added to the context for this
                        // attachment.
                        return ApiResult.ResponseBadRequest("Failed to upload content attachment, Please try again!");
                    }
                }
            }

            _context.ContentAttachments.Add(newAttachment);
            return null;
        }

        /// <summary>
        /// Unlike AddContentAttachmentAsync, an upload result never stops this loop. It tries an
        /// upload for every item, and an item whose upload fails still gets a record, with no
        /// ContentPath. The base folder comes from the FilePaths:TrainingAttachmentPath setting,
        /// and one save at the end writes all the records.
        /// </summary>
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

                // contentId is stored as TrainingModuleId, so each attachment is tied to that
                // module.
                newAttachment.TrainingModuleId = contentId;
                _context.ContentAttachments.Add(newAttachment);
            }

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Adds one embed link under the module for each request item and saves once. An empty
        /// collection adds nothing.
        /// </summary>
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

        /// <summary>
        /// Loads the assessment and its settings by the request id. When no assessment matches,
        /// nothing changes and nothing is saved. Null request values fall back to defaults: retake
        /// off, 0 maximum attempts and 0 passing percentage. RetakeDelay is copied as it is,
        /// including null.
        /// </summary>
        private async Task UpdateAssessments(UpdateModuleAssessment assessment)
        {
            var assessmentData = await _context.Assessments.Where(query => query.Id == assessment.Id).FirstOrDefaultAsync();
            var assessmentSettings = await _context.AssessmentSettings.Where(query => query.AssessmentId == assessment.Id).FirstOrDefaultAsync();

            if (assessmentData is not null)
            {
                assessmentData.Title = assessment.Title;
                assessmentSettings.IsRetakeEnabled = assessment.IsRetakeEnabled ?? false;
                assessmentSettings.RetakeDelay = assessment.RetakeDelay;
                assessmentSettings.MaxAttemptCount = assessment.MaxAttemptCount ?? 0;
                assessmentSettings.PassingPercentage = assessment.PassingPercentage ?? 0;
                // The total is taken again from the scores in the request, with a null score
                // counting as 0. Scores of 5, null and 3 give 8, and no questions give 0. The
                // question rows themselves are not changed here.
                assessmentSettings.TotalScore = assessment.Questions?.Sum(q => q.Score.HasValue ? q.Score.Value : 0) ?? 0;
                assessmentSettings.IsShuffle = assessment.IsShuffle;

                _context.Assessments.Update(assessmentData);
                _context.AssessmentSettings.Update(assessmentSettings);

                await _context.SaveChangesAsync();
            }
        }

        private async Task UpdateUploadedAssessments(UpdateModuleAssessment assessment)
        {
            // Passes the request unchanged to UpdateAssessments.
            await UpdateAssessments(assessment);
        }


        /// <summary>
        /// Creates the assessment with parentId as owner and currentUserId as creator, marked as a
        /// training assessment for the given module. Null request values become empty strings or 0.
        /// </summary>
        private async Task CreateAssessments(UpdateModuleAssessment assessment, Guid moduleId, Guid parentId, Guid currentUserId)
        {
            var newAssessment = new Assessment
            {
                UserId = parentId,
                CreatedById = currentUserId,
                Title = assessment.Title ?? string.Empty,
                TrainingModuleId = moduleId,
                AssessmentType = AssessmentTypeEnum.TrainingAssessment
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

            // This first save writes the assessment and its settings. Each question is then saved
            // with its answers, and a last save follows the loop.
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
                                 Label = answer.Label ?? string.Empty,
                                 Index = answer.Index
                             };
                            _context.QuestionAnswers.Add(newQuestionAnswer);
                        }
                    }

                    // Saving inside the loop writes each question together with its answers before
                    // the next question starts.
                    await _context.SaveChangesAsync();
                }
            }

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Validates the MultiOptions questions and returns BadRequest with the validator's message
        /// at the first failure, before anything is written. When every question passes, it creates
        /// the assessment and returns null.
        /// </summary>
        private async Task<ApiResult> CreateAssessmentsFromModuleAssessmentAsync(ModuleAssessment assessment, Guid moduleId, Guid parentId, Guid currentUserId)
        {
            if (assessment.Questions != null && assessment.Questions.Count > 0)
            {
                // Questions are checked in Index order, so when several are invalid, the error is
                // for the one with the lowest Index.
                foreach (var question in assessment.Questions.OrderBy(q => q.Index).ToList())
                {
                    // Only answer labels that are not blank take part in validation. Answers
                    // labelled "A", "" and "B" give ["A", "B"], and a question with no answers
                    // gives an empty list.
                    var answerLabels = question.Answers?.Select(a => a.Label).Where(l => !string.IsNullOrWhiteSpace(l)).ToList() ?? new List<string>();

                    if (question.QuestionType == QuestionTypeEnum.MultiOptions)
                    {
                        var (isValid, error) = ValidateMultiOptionsQuestion(question.AcceptedAnswerLabels, answerLabels, question.Title);
                        if (!isValid) return ApiResult.ResponseBadRequest(error);
                    }

                    // A MultiOptions question must pass ValidateMultiOptionsQuestion before
                    // ValidateMultiCorrectOptionsQuestion runs on the same labels.
                    if (question.QuestionType == QuestionTypeEnum.MultiOptions)
                    {
                        var (isValid, error) = ValidateMultiCorrectOptionsQuestion(question.AcceptedAnswerLabels, answerLabels, question.Title);
                        if (!isValid) return ApiResult.ResponseBadRequest(error);
                    }
                }
            }

            // Mapping to the update request shape lets this path use the same CreateAssessments
            // code as the module update path.
            var updateRequest = MapModuleAssessmentToUpdate(assessment);
            await CreateAssessments(updateRequest, moduleId, parentId, currentUserId);
            return null;
        }

        #endregion
    }
}
