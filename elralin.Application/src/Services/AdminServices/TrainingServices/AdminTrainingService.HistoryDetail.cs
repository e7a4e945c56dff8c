/*
 * Builds the detailed view of one archived training history for the signed-in user and returns it
 * inside an ApiResult. The method checks that the session's user still exists and that the
 * category's metadata adapter supports attestation. It then resolves the parent account id and
 * loads the matching history with its modules, assessments, attachments, embed links and
 * assignments. AutoMapper fills the response, and the module list is then rebuilt by hand in one
 * of two ways, depending on whether the training was created or uploaded. Attachment paths are
 * exchanged for file URLs from storage, and watermark settings are added from the parent's
 * settings when needed.
 */
using elralin.Shared.Enums.Training;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Looks up the history whose TrainingAuditLogId equals id, stored under the caller's
        /// parent id, in the given category. A missing user row gives unauthorized, an adapter
        /// without attestation support gives forbidden, and no match gives not found. Any exception
        /// is logged and becomes a server error; otherwise the response is returned as success.
        /// </summary>
        public async Task<ApiResult<TrainingDetailResponse>> GetHistoryByIdAsync(Guid id, TrainingCategoryEnum type)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                // A session whose user id no longer matches a Users row is turned away here,
                // before any training data is read.
                var isUserExist = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if(isUserExist == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // The adapter is chosen by category, and this cheap check runs before the large
                // query below.
                var adapter = _metadataFactory.GetMetadata(type);

                if (!adapter.SupportsAttestation)
                    return ApiResult.ResponseForbidden("Training history is only available for Policies and Procedures.");

                // Histories are matched on this parent id rather than the caller's own id, and the
                // same id later selects the watermark setting.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Modules is repeated because each nested branch under it needs its own
                // Include/ThenInclude chain. Questions and their answers are ordered by Index
                // inside the include, so the mapped questions keep that order. Both sides of the
                // category comparison are cast to int.
                var query = await _context.TrainingHistories
                    .Include(q => q.Assessment)
                    .Include(q => q.Modules)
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
                    .Where(q => q.UserId == parentId && q.TrainingAuditLogId == id && (int)q.Category == (int)type)
                    .FirstOrDefaultAsync();

                if (query == null) return ApiResult.ResponseNotFound("No training history found on the server!");

                // For an InitiatedType other than Created or Uploaded, the Modules that AutoMapper
                // produced are returned untouched. The two branches below overwrite them.
                var response = _mapper.Map<TrainingDetailResponse>(query);

                // Created trainings convert every loaded module. Modules carry no OrderBy in the
                // query, so Index is copied for callers to sort on.
                if(query.InitiatedType == Shared.Enums.Training.TrainingInitiatedTypeEnum.Created)
                {
                    var module = new List<TrainingDetailModulesResponse>();

                    // When Modules is null, the loop is skipped and response.Modules becomes an
                    // empty list, replacing the mapped value.
                    if(query.Modules != null)
                    {
                        foreach (var item in query.Modules)
                        {
                            var data = new TrainingDetailModulesResponse()
                            {
                                Id = item.Id,
                                Title = item.Title,
                                Index = item.Index,
                                MainContent = item.MainContent,
                                CanCopy = item.CanCopy,
                                CanReadAloud = item.CanReadAloud,
                                HasWatermark = item.HasWatermark
                            };

                            // A null ContentAttachments leaves data.Attachments unset. An empty
                            // collection yields an empty list.
                            if(item.ContentAttachments != null)
                            {
                                var attachments = new List<TrainingDetailAttachmentResponse>();

                                foreach(var items in item.ContentAttachments)
                                {
                                    var attach = new TrainingDetailAttachmentResponse()
                                    {
                                        Id = items.Id,
                                        ContentFileName = items.ContentFileName,
                                        ExtensionType = items.ExtensionType,
                                        Size = items.Size,
                                        IsMainContentAttachment = items.IsMainContentAttachment,
                                        CanDownload = items.CanDownload,
                                        CanPrint = items.CanPrint,
                                    };

                                    // Only attachments with a non-blank ContentPath ask storage
                                    // for a URL. A non-200 status leaves FileUrl unset instead of
                                    // failing the request.
                                    if(!string.IsNullOrWhiteSpace(items.ContentPath))
                                    {
                                        // getFile is dynamic, so Status and Location are bound at
                                        // runtime, and a missing member throws into the catch
                                        // below. The awaits run one at a time, so a module with
                                        // three attachments makes three sequential storage calls.
                                        dynamic getFile = await _fileStorage.GetFileUrlAsync(items.ContentPath, 30);

                                        if (getFile.Status == 200)
                                            attach.FileUrl = getFile.Location;
                                    }

                                    attachments.Add(attach);
                                }

                                data.Attachments = attachments;
                            }

                           // Links are assigned only when at least one exists. Unlike attachments,
                           // an empty collection leaves EmbedLinks unset rather than empty.
                           if(item.EmbedLinks != null && item.EmbedLinks.Count > 0)
                            {
                                var linkList = new List<DetailResponseModuleEmbedLinks>();

                                foreach (var embed in item.EmbedLinks)
                                {
                                    linkList.Add(new DetailResponseModuleEmbedLinks
                                    {
                                        Id = embed.Id.ToString(),
                                        Link = embed.Link,
                                        Title = embed.Title
                                    });
                                }

                                data.EmbedLinks = linkList;
                            }

                           // A module without an AssessmentSetting still gets an assessment, with
                           // IsRetakeEnabled false and MaxAttemptCount, PassingPercentage and
                           // TotalScore all 0.
                           if(item.ModuleAssessment != null)
                            {
                                var assessment = new TrainingDetailModuleAssessment();

                                assessment.Id = item.ModuleAssessment.Id.ToString();

                                assessment.Title = item.ModuleAssessment.Title;

                                // A null question collection becomes an empty list, so callers
                                // never receive null Questions here.
                                assessment.Questions = item.ModuleAssessment.AssessmentQuestions?
                                    .Select(_mapper.Map <TrainingDetailAssessmentQuestionResponse>).
                                    ToList() ?? new List<TrainingDetailAssessmentQuestionResponse>();

                                assessment.IsRetakeEnabled = item.ModuleAssessment.AssessmentSetting?.IsRetakeEnabled ?? false;

                                assessment.MaxAttemptCount = item.ModuleAssessment.AssessmentSetting?.MaxAttemptCount ?? 0;

                                assessment.PassingPercentage = item.ModuleAssessment.AssessmentSetting?.PassingPercentage ?? 0;

                                assessment.TotalScore = item.ModuleAssessment.AssessmentSetting?.TotalScore ?? 0;

                                data.Assessment = assessment;
                            }

                           module.Add(data);
                        }
                    }
                    response.Modules = module;
                }
                else if(query.InitiatedType == Shared.Enums.Training.TrainingInitiatedTypeEnum.Uploaded)
                {
                    // Uploaded trainings use only the first module, and any further modules are
                    // ignored. With no module, response.Modules keeps the AutoMapper result.
                    var module = query.Modules?.FirstOrDefault();
                    if(module != null)
                    {
                        var module_data = new List<TrainingDetailModulesResponse>();
                        var assessment = module.ModuleAssessment;

                        // Unlike the Created branch, Title, Index and MainContent are not copied
                        // for an uploaded module.
                        var response_data = new TrainingDetailModulesResponse()
                        {
                            Id = module.Id,
                            CanCopy = module.CanCopy,
                            CanReadAloud = module.CanReadAloud,
                            HasWatermark = module.HasWatermark
                        };

                        if(module.ContentAttachments != null)
                        {
                            var attachments = new List<TrainingDetailAttachmentResponse>();

                            foreach (var item in module.ContentAttachments)
                            {
                                var attach = new TrainingDetailAttachmentResponse()
                                {
                                    Id = item.Id,
                                    ContentFileName = item.ContentFileName,
                                    ExtensionType = item.ExtensionType,
                                    Size = item.Size,
                                    IsMainContentAttachment = item.IsMainContentAttachment,
                                    CanPrint = item.CanPrint,
                                    CanDownload = item.CanDownload
                                };

                                // Same rule as the Created branch: a blank path or a non-200
                                // storage status leaves FileUrl empty.
                                if (!string.IsNullOrWhiteSpace(item.ContentPath))
                                {
                                    dynamic getFile = await _fileStorage.GetFileUrlAsync(item.ContentPath, 30);

                                    if (getFile.Status == 200)
                                        attach.FileUrl = getFile.Location;
                                }

                                attachments.Add(attach);
                            }

                            response_data.Attachments = attachments;
                        }

                        // Setting values fall back to false and 0 when AssessmentSetting is
                        // absent, exactly as in the Created branch.
                        if (assessment != null)
                        {
                            var assessmentData = new TrainingDetailModuleAssessment();

                            assessmentData.Id = assessment.Id.ToString();

                            assessmentData.Title = assessment.Title;

                            assessmentData.Questions = assessment.AssessmentQuestions?
                                .Select(_mapper.Map<TrainingDetailAssessmentQuestionResponse>).
                                ToList() ?? new List<TrainingDetailAssessmentQuestionResponse>();

                            assessmentData.IsRetakeEnabled = assessment.AssessmentSetting?.IsRetakeEnabled ?? false;

                            assessmentData.MaxAttemptCount = assessment.AssessmentSetting?.MaxAttemptCount ?? 0;

                            assessmentData.PassingPercentage = assessment.AssessmentSetting?.PassingPercentage ?? 0;

                            assessmentData.TotalScore = assessment.AssessmentSetting?.TotalScore ?? 0;

                            response_data.Assessment = assessmentData;
                        }

                        // EmbedLinks stays unset when the module has no links.
                        if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                        {
                            var linkList = new List<DetailResponseModuleEmbedLinks>();

                            foreach (var embed in module.EmbedLinks)
                            {
                                linkList.Add(new DetailResponseModuleEmbedLinks
                                {
                                    Id = embed.Id.ToString(),
                                    Link = embed.Link,
                                    Title = embed.Title
                                });
                            }

                            response_data.EmbedLinks = linkList;
                        }

                        module_data.Add(response_data);
                        // The mapped Modules are replaced only on this path, so an uploaded
                        // history always ends with at most one module in the response.
                        response.Modules = module_data;
                    }
                }

                // HasWatermark comes from the mapped response. The setting is looked up by the
                // parent id, and when no row exists WaterMarkSetting stays unset.
                if(response.HasWatermark)
                {
                    var setting = await _context.Settings.Where(p => p.UserId == parentId).FirstOrDefaultAsync();

                    if (setting != null)
                        response.WaterMarkSetting = new Responses.UserResponses.UserTrainings.WaterMarkSettingResponse { Opacity = setting.Opacity, WaterMarkText = setting.WaterMarkText, FontSize = setting.FontSize };
                }

                return ApiResult.ResponseSuccess(response);
            }
            catch(Exception ex)
            {
                // The log entry carries both the requested id and category, so a failure can be
                // traced to the exact lookup.
                _logger.LogError(ex, "GetHistoryByIdAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, ex.Message);

                // The inner exception's message is preferred when present and is passed back to
                // the caller as the error text.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
