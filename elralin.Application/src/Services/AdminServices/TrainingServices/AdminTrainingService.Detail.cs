/*
 * Builds the admin detail view of one training, scoped to the account that owns the caller, and
 * returns it wrapped in an ApiResult. GetByIdAsync first checks that the caller exists. It then
 * eager-loads the training with its modules, assessments, assignments, reminder and categories,
 * and lets AutoMapper fill the base response. Next it rebuilds the module list by hand, one way
 * for created trainings and another for uploaded ones, and asks the file storage service for
 * attachment URLs. Last it adds watermark settings, rewrites the creation time for the caller's
 * timezone, and turns any exception into a server-error result.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System.Dynamic;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        public async Task<ApiResult<TrainingDetailResponse>> GetByIdAsync(Guid id, TrainingCategoryEnum type)
        {
            try
            {
                // These token values are read up front but only matter at the end, where the
                // creation time is converted and formatted.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var userInfo = _currentUser.GetCurrentUser();
                // The session's user id must still match a stored user; if it doesn't, the call
                // stops with an unauthorized result before any training data is read.
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // Trainings are matched on the parent id, not the caller's own id, so every user
                // under the same parent sees that parent's trainings.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // The filtered includes return modules, questions and answers sorted by Index, and
                // the later loops rely on that order. Modules is included more than once so that
                // each ThenInclude branch (setting, attachments, links) is loaded as well.
                var training = await _context.Trainings               
                    .Include(q => q.Assessment)
                    .Include(q => q.Modules.OrderBy(q => q.Index))
                    .ThenInclude(q => q.ModuleAssessment)
                    .ThenInclude(q => q.AssessmentQuestions.OrderBy(q => q.Index))
                    .ThenInclude(q => q.QuestionAnswers.OrderBy(q => q.Index))
                    .Include(q => q.Modules)
                    .ThenInclude(q => q.ModuleAssessment)
                    .ThenInclude(q => q!.AssessmentSetting)
                    .Include(q => q.Modules)
                    .ThenInclude(q => q.ContentAttachments)
                    .Include(q => q.Modules)
                    .ThenInclude(q => q.EmbedLinks)
                    .Include(q => q.TeamTrainings)
                    .ThenInclude(q => q.Team)
                    .Include(q => q.UserTrainings)
                    .ThenInclude(q => q.User)
                    .Include(q => q.DepartmentTrainings)
                    .ThenInclude(q => q.Department)
                    .Include(q => q.LocationTrainings)
                    .ThenInclude(q => q.Location)
                    .Include(q => q.Reminder)
                    .ThenInclude(q => q!.ReminderSettings)
                    .Include(q => q.TrainingCategories)
                    .ThenInclude(q => q.Category)
                    .FirstOrDefaultAsync(q => q.UserId == parentId
                                                && q.Id == id
                                                && q.Category == type);


                // A training that exists but belongs to another parent, or whose Category differs
                // from the requested type, also ends up here as not found.
                if (training is null) return ApiResult.ResponseNotFound("No training found on the server!");



                // The mapped result is only a base; module data and several flags are overwritten
                // below.
                var response = _mapper.Map<TrainingDetailResponse>(training);

                // Empty lists replace null so clients never get null for these collections, even
                // when the branches below leave them alone.
                if (response.Categories == null)
                {
                    response.Categories = [];
                }

                if (response.Modules == null)
                {
                    response.Modules = [];
                }

                #region Map Modules
                // For a created training every non-deleted module becomes its own entry, in Index
                // order. The mapped module list is replaced outright, so a training with no live
                // modules ends up with an empty list.
                if (training.InitiatedType == TrainingInitiatedTypeEnum.Created)
                {
                    var modules = new List<TrainingDetailModulesResponse>();

                    if (training.Modules != null && training.Modules.Any())
                    {
                        foreach (var module in training.Modules.Where(m => !m.IsDeleted))
                        {
                            var moduleVm = new TrainingDetailModulesResponse
                            {
                                Id = module.Id,
                                Title = module.Title,
                                Index = module.Index,
                                MainContent = module.MainContent,
                                CanCopy = module.CanCopy,
                                CanReadAloud = module.CanReadAloud,
                                HasWatermark = module.HasWatermark,
                            };

                            // === Attachments ===
                            if (module.ContentAttachments != null)
                            {
                                var attachmentVm = new List<TrainingDetailAttachmentResponse>();

                                foreach (var attachment in module.ContentAttachments)
                                {
                                    var attachVm = new TrainingDetailAttachmentResponse
                                    {
                                        Id = attachment.Id,
                                        ContentFileName = attachment.ContentFileName,
                                        ExtensionType = attachment.ExtensionType,
                                        Size = attachment.Size,
                                        IsMainContentAttachment = attachment.IsMainContentAttachment,
                                        CanDownload = attachment.CanDownload,
                                        CanPrint = attachment.CanPrint
                                    };

                                    // Attachments without a stored path are still listed, just
                                    // with no URL.
                                    if(!string.IsNullOrWhiteSpace(attachment.ContentPath))
                                    {
                                        // The result is dynamic, so Status and Location are
                                        // resolved at runtime; a missing member throws and is
                                        // caught by the outer handler.
                                        dynamic fileLink = await _fileStorage.GetFileUrlAsync(attachment.ContentPath, 30);

                                        // Any status other than 200 leaves FileUrl unset and does
                                        // not stop the loop.
                                        if (fileLink.Status == 200)
                                            attachVm.FileUrl = fileLink.Location;
                                    }

                                    attachmentVm.Add(attachVm);
                                }

                                moduleVm.Attachments = attachmentVm;

                            }

                            // === Links ===
                            if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                            {
                                var embedLinksVm = new List<DetailResponseModuleEmbedLinks>();

                                foreach (var emL in module.EmbedLinks)
                                {
                                    embedLinksVm.Add(new DetailResponseModuleEmbedLinks
                                    {
                                        Id = emL.Id.ToString(),
                                        Link = emL.Link,
                                        Title = emL.Title,
                                    });
                                }

                                moduleVm.EmbedLinks = embedLinksVm;
                            }

                            // === Assessment ===
                            if (module.ModuleAssessment != null)
                            {
                                // A module without an assessment setting still gets an assessment,
                                // with retake off and attempt count, passing percentage and total
                                // score all at 0.
                                moduleVm.Assessment = new TrainingDetailModuleAssessment()
                                {
                                    Id = module.ModuleAssessment.Id.ToString(),
                                    Title = module.ModuleAssessment.Title,
                                    Questions = module.ModuleAssessment.AssessmentQuestions?
                                        .Select(_mapper.Map<TrainingDetailAssessmentQuestionResponse>)
                                        .ToList() ?? new List<TrainingDetailAssessmentQuestionResponse>(),
                                    IsRetakeEnabled = module.ModuleAssessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                                    MaxAttemptCount = module.ModuleAssessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                                    PassingPercentage = module.ModuleAssessment.AssessmentSetting?.PassingPercentage ?? 0,
                                    TotalScore = module.ModuleAssessment.AssessmentSetting?.TotalScore ?? 0,
                                };
                            }

                            modules.Add(moduleVm);
                        }
                    }
                    // This replaces the whole list, so modules the mapper produced never reach the
                    // caller in this branch.
                    response.Modules = modules;
                }
                #endregion

                #region Map capsules
                else if(training.InitiatedType == TrainingInitiatedTypeEnum.Uploaded)
                {
                    // Because the include sorts modules by Index, this picks the lowest-indexed
                    // live module; the others are ignored.
                    var module = training.Modules?.Where(m => !m.IsDeleted).FirstOrDefault();

                    // With no live module the list built by the mapper, or the empty list set
                    // above, is left unchanged.
                    if (module != null)
                    {
                        var modules = new List<TrainingDetailModulesResponse>();

                        var assessment = module.ModuleAssessment;
                        // Title, Index and MainContent are not copied here, unlike the created
                        // branch.
                        var moduleVm = new TrainingDetailModulesResponse
                        {
                            Id = module.Id,                          
                            CanCopy = module.CanCopy,
                            CanReadAloud = module.CanReadAloud,
                            HasWatermark = module.HasWatermark,
                        };

                        // === Attachments ===
                        if (module.ContentAttachments != null)
                        {
                            var attachmentVm = new List<TrainingDetailAttachmentResponse>();

                            foreach (var attachment in module.ContentAttachments)
                            {
                                var attachVm = new TrainingDetailAttachmentResponse
                                {
                                    Id = attachment.Id,
                                    ContentFileName = attachment.ContentFileName,
                                    ExtensionType = attachment.ExtensionType,
                                    Size = attachment.Size,
                                    IsMainContentAttachment = attachment.IsMainContentAttachment,
                                };

                                // The main attachment's print and download flags are also copied
                                // to the training level. If several attachments are marked main,
                                // the last one in the loop wins; if none is, the mapped values
                                // stay.
                                if (attachment.IsMainContentAttachment)
                                {
                                    response.CanPrint = attachment.CanPrint;
                                    response.CanDownload = attachment.CanDownload;
                                }

                                attachVm.CanDownload = attachment.CanDownload;
                                attachVm.CanPrint = attachment.CanPrint;

                                if (!string.IsNullOrWhiteSpace(attachment.ContentPath))
                                {
                                    // Same rule as in the created branch: the URL is set only when
                                    // the storage call reports status 200.
                                    dynamic fileLink = await _fileStorage.GetFileUrlAsync(attachment.ContentPath, 30);
                                    if (fileLink.Status == 200)
                                        attachVm.FileUrl = fileLink.Location;
                                }

                                attachmentVm.Add(attachVm);
                            }

                            moduleVm.Attachments = attachmentVm;
                        }

                        // === Links ===
                        if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                        {
                            var embedLinksVm = new List<DetailResponseModuleEmbedLinks>();

                            foreach (var emL in module.EmbedLinks)
                            {
                                embedLinksVm.Add(new DetailResponseModuleEmbedLinks
                                {
                                    Id = emL.Id.ToString(),
                                    Link = emL.Link,
                                    Title = emL.Title,
                                });
                            }

                            moduleVm.EmbedLinks = embedLinksVm;
                        }

                        // === Assessment ===
                        if (assessment != null)
                        {
                            // Defaults when no setting is loaded are the same as in the created
                            // branch.
                            moduleVm.Assessment = new TrainingDetailModuleAssessment()
                            {
                                Id = assessment.Id.ToString(),
                                Title = assessment.Title,
                                Questions = assessment.AssessmentQuestions?
                                    .Select(_mapper.Map<TrainingDetailAssessmentQuestionResponse>)
                                    .ToList() ?? new List<TrainingDetailAssessmentQuestionResponse>(),
                                IsRetakeEnabled = assessment.AssessmentSetting?.IsRetakeEnabled ?? false,
                                MaxAttemptCount = assessment.AssessmentSetting?.MaxAttemptCount ?? 0,
                                PassingPercentage = assessment.AssessmentSetting?.PassingPercentage ?? 0,
                                TotalScore = assessment.AssessmentSetting?.TotalScore ?? 0,
                            };
                        }

                        modules.Add(moduleVm);

                        // A single-item list: the capsule's module is the only entry the caller
                        // sees.
                        response.Modules = modules;
                    }
                }
                #endregion

                // HasWatermark comes from the mapped response, so watermark settings are fetched
                // only for trainings that ask for them.
                if (response.HasWatermark)
                {
                    // Watermark settings are stored per parent account, the same id used to scope
                    // the training lookup.
                    var setting = await _context.Settings
                        .FirstOrDefaultAsync(p => p.UserId == parentId);

                    // When the parent has no settings row, WaterMarkSetting stays unset even
                    // though HasWatermark is true.
                    if (setting is not null)
                    {
                        response.WaterMarkSetting = new()
                        {
                            Opacity = setting.Opacity,
                            WaterMarkText = setting.WaterMarkText,
                            FontSize = setting.FontSize,
                        };
                    }
                }
              
                // CreatedAt is a string in the response, so it has to be parsed back into a
                // DateTime before it can be converted.
                if(response.CreatedAt != null)
                {
                   // DateTime.Parse reads the text with the current culture. The value is then
                   // shifted into the caller's timezone and written back with the caller's date
                   // format, so a date-only format such as yyyy-MM-dd drops the time of day. Text
                   // that cannot be parsed throws and ends in the catch below.
                   response.CreatedAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(response.CreatedAt), userTimezone).ToString(userDateFormat);
                }


                // Every early exit above returns an unauthorized or not-found result; only a fully
                // built response reaches this success path.
                return ApiResult.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                // Every failure is logged here: the database queries, the storage calls, the
                // dynamic member access, the mapping and the date parsing.
                _logger.LogError(ex, "GetByIdAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, ex.Message);
                // The inner exception's message is preferred when present, since that is often
                // where the database error text is found.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
