/*
 * Updates an existing training owned by the caller's parent account: it validates the request,
 * copies its settings onto the loaded training, decides between draft, scheduled and published
 * status, then reconciles modules, attachments, embed links and assessments against the request.
 * Trainings of the Created kind reconcile every module by Id, while Uploaded trainings only touch
 * their first module and its main attachment. After the module work, a history entry is written
 * and every assignment of the training takes the new version; material revisions also reset
 * learner progress, expire attestations and notify the affected learners. Category links are
 * replaced last. Many steps call SaveChangesAsync on their own, so a return partway through leaves
 * the earlier steps committed.
 */
using System.Dynamic;
using System.IO.Compression;
using System.Linq.Expressions;
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.Training;
using elralin.Infrastructure.Persistence;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using PuppeteerSharp;
using ValidationFailure = FluentValidation.Results.ValidationFailure;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Returns a bad request for validation failures, unauthorized when the session user no
        /// longer exists, not found for a training outside the caller's parent account or category,
        /// conflict when a published training is rescheduled, and a server error for any thrown
        /// exception. Otherwise it returns success, with the message depending on whether the
        /// training ended as draft, scheduled or published.
        /// </summary>
        public async Task<ApiResult> UpdateTrainingAsync(Guid id, UpdateTrainingRequest request, TrainingCategoryEnum type)
        {
            try
            {
                // Validation must run before IsValid and ValidationResult are read, because both
                // are filled by this call.
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                // The session only carries an Id, so the user row is looked up to confirm the
                // account still exists before anything is changed.
                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Get parentId
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Pre-load training
                var training = await _context.Trainings
                    .Include(q => q.Modules!)
                        .ThenInclude(q => q.ModuleAssessment!)
                            .ThenInclude(q => q.AssessmentQuestions)
                                .ThenInclude(q => q.QuestionAnswers)
                    .Include(q => q.Modules!)
                        .ThenInclude(q => q.ModuleAssessment!)
                            .ThenInclude(q => q.AssessmentSetting)
                    .Include(q => q.Modules!)
                        .ThenInclude(q => q.ContentAttachments)
                    .Include(q => q.Modules!)
                        .ThenInclude(q => q.EmbedLinks)
                    .Include(q => q.TeamTrainings!)
                        .ThenInclude(q => q.Team)
                    .Include(q => q.UserTrainings!)
                        .ThenInclude(q => q.User)
                    .Include(q => q.DepartmentTrainings!)
                        .ThenInclude(q => q.Department)
                    .Include(q => q.LocationTrainings!)
                        .ThenInclude(q => q.Location)
                    .FirstOrDefaultAsync(q => q.UserId == parentId && q.Id == id && (int)q.Category == ((int)type));

                // The lookup requires the training's UserId to equal the parent Id and its
                // Category to match the requested type, so a right Id under the wrong account or
                // type is reported as not found.
                if (training == null)
                    return ApiResult.ResponseNotFound("No training found on the server!");

                // Validate requested category IDs before any changes are saved
                if (request.CategoryIds != null && request.CategoryIds.Any())
                {
                    // Counts the requested categories that exist and are not deleted. Duplicates
                    // in the request also fail this check: [X, X] matches one row, and 1 differs
                    // from the request count of 2.
                    var requestedValidCategoryCount = await _context.Categories
                        .Where(c => request.CategoryIds.Contains(c.Id) && !c.IsDeleted)
                        .CountAsync();

                    if (requestedValidCategoryCount != request.CategoryIds.Count)
                    {
                        // At this point nothing has been changed or saved, so rejecting here
                        // leaves the training untouched.
                        return ApiResult.ResponseBadRequest("One or more category IDs are invalid.");
                    }
                }

                // Captured before the request overwrites Version, so the history entry written
                // later can record the old and new versions side by side.
                var previousVersion = training.Version;

                //Only the training that are still in draft can be scheduled. Note: Training that were publish earlier and scheduled will be blocked from re-scheduled since it's already published.
                if (request?.ScheduledAt != null && training.Status == TrainingStatusEnum.Published)
                    return ApiResult.ResponseConflict("Sorry! You cannot scheduled a training that's already in the publish mode.");

                training.Title = request!.Title;
                // A blank or whitespace Duration is stored as an empty string, not null.
                training.Duration = !string.IsNullOrWhiteSpace(request.Duration) ? request.Duration : "";
                // A blank Description is stored as null, unlike Duration.
                training.Description = (!string.IsNullOrWhiteSpace(request?.Description)) ? request.Description : null;
                training.HasCertificate = request!.HasCertificate;
                training.AttestationText = request!.AttestationText;
                training.HasAttestation = request!.HasAttestation;
                training.CanCopy = request!.CanCopy;
                training.HasWatermark = request!.HasWatermark;
                training.CanReadAloud = request!.CanReadAloud;
                training.IsTrainingDownloadEnabled = request!.IsTrainingDownloadEnabled;
                training.IsCertificateAttestationDownloadEnabled = request!.IsCertificateAttestationDownloadEnabled;

                // This draft status is provisional; the draft and schedule branch further down
                // sets the final status.
                training.Status = TrainingStatusEnum.Draft;
                // A missing version falls back to "v1.0" on the training. Assigned trainings later
                // copy request.Version as it is, without this fallback.
                training.Version = request.Version ?? "v1.0";
                training.UpdatedById = userInfo.Id;

                if (request!.HasCertificate == true)
                {
                    // The certificate is only linked when one with the requested Id belongs to the
                    // same parent account. If none matches, TrainingCertificateId keeps its
                    // previous value.
                    var preCert = await _context.TrainingCertificates
                        .FirstOrDefaultAsync(q => q.Id == request.TrainingCertificateId && q.UserId == parentId);

                    if (preCert != null)
                    {
                        training.TrainingCertificateId = request!.TrainingCertificateId;
                        // The link is written on both sides: the training points at the
                        // certificate and the certificate records this training's Id.
                        preCert.TrainingId = training.Id;
                        _context.TrainingCertificates.Update(preCert);
                    }
                }
                else
                {
                    // Turning certificates off clears CertificateId and forces HasCertificate to
                    // false.
                    training.CertificateId = null;
                    training.HasCertificate = false;
                }


                //Ensure assessment that are to be attested can't have content certificate definition.
                if (_metadataFactory.GetMetadata(type).SupportsAttestation)
                {
                    // This runs after the certificate block, so for categories whose metadata
                    // supports attestation it overrides whatever the request asked for.
                    // TrainingCertificateId is not touched here.
                    training.HasCertificate = false;
                    training.CertificateId = null;
                }


                // Handle Draft and Scheduling Logic
                if (request!.IsDraft)
                {
                    // IsDraft takes priority over ScheduledAt. A request with both set ends as a
                    // draft with no schedule.
                    training.ScheduledAt = null;
                    training.Status = TrainingStatusEnum.Draft;
                }
                else if (request.ScheduledAt != null)
                {
                    // A training only becomes Scheduled when IsDraft is false and a date is given.
                    // With neither, it is published at once.
                    training.ScheduledAt = request.ScheduledAt;
                    training.Status = TrainingStatusEnum.Scheduled;
                }
                else
                {
                    training.ScheduledAt = null;
                    training.Status = TrainingStatusEnum.Published;

                }

                //Process Cover Image 
                if (request!.CoverImage != null)
                {
                    var path = _configuration["FilePaths:TrainingCoverImage"];
                    // A new Guid prefix keeps uploads with the same client file name apart.
                    // Path.GetFileName drops any directory part sent by the client.
                    var customFileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.CoverImage.FileName)}";
                    var generatedFilePath = Path.Combine(path!, customFileName);

                    dynamic trainingCoverImage = await _fileStorage.UploadFileAsync(request.CoverImage, generatedFilePath);
                    // The upload result is dynamic and only its Status is checked. Any value other
                    // than 200 aborts the update before this method has saved anything.
                    if (trainingCoverImage.Status != 200)
                    {
                        return ApiResult.ResponseBadRequest("Failed to upload cover image, Please try again!");
                    }

                    // The stored value is the generated storage path, not the client's file name.
                    training.CoverImage = generatedFilePath;
                    generatedFilePath = null;
                }


                // Marks the whole tracked training as modified, so its scalar changes are written
                // by the next SaveChangesAsync.
                _context.Trainings.Update(training);
                // Only Created trainings take part in full module reconciliation. If the request
                // sends no modules at all, this block is skipped and no existing module is
                // deleted.
                if (training.InitiatedType == TrainingInitiatedTypeEnum.Created)
                {
                    // Update existing modules (those with non-empty Id)
                    if (request.Modules?.Count > 0)
                    {
                        var updateModuleRequests = request.Modules.Where(q => !string.IsNullOrWhiteSpace(q.Id)).ToList();
                        // Guid.Parse throws on a non-Guid Id, which lands in the outer catch as a
                        // server error.
                        var requestModuleIds = updateModuleRequests.Select(x => Guid.Parse(x.Id!)).ToList();

                        var existingModules = await _context.TrainingModules.Where(q => q.TrainingId == training.Id).ToListAsync();
                        // Existing modules whose Id is absent from the request are deleted. For
                        // example, with stored modules A, B, C and request Ids A and C plus one
                        // new module, only B is removed.
                        var modulesToDelete = existingModules.Where(m => !requestModuleIds.Contains(m.Id)).ToList();

                        if (modulesToDelete.Any())
                        {
                            foreach (var m in modulesToDelete)
                            {
                                var assignedMods = await _context.AssignedTrainingModules.Where(q => q.TrainingModuleId == m.Id).ToListAsync();
                                var assignedModsIds = assignedMods.Select(x => x.Id).ToList();
                                // Dependents are removed before their parents: assigned
                                // assessments tied to the module's assigned copies first, then the
                                // assigned modules, then the modules themselves. Each stage is
                                // saved before the next one runs.
                                var assignedAssessments = await _context.AssignedAssessments.Where(x => x.AssignedTrainingModuleId.HasValue && assignedModsIds.Contains(x.AssignedTrainingModuleId.Value)).ToListAsync();
                                if (assignedAssessments.Any())
                                {
                                    _context.AssignedAssessments.RemoveRange(assignedAssessments);
                                    await _context.SaveChangesAsync();
                                }
                                if (assignedMods.Any())
                                {
                                    _context.AssignedTrainingModules.RemoveRange(assignedMods);
                                    await _context.SaveChangesAsync();
                                }
                            }
                            _context.TrainingModules.RemoveRange(modulesToDelete);
                            await _context.SaveChangesAsync();
                        }

                        // New modules (those without an Id)
                        var newModuleRequests = request.Modules.Where(q => string.IsNullOrWhiteSpace(q.Id)).ToList();

                        // Each module is reloaded by Id. A request Id that matches no stored
                        // module is skipped without an error.
                        foreach (var emod in updateModuleRequests)
                        {

                            //Here we will get current module.
                            var currentModule = await _context.TrainingModules
                            .Where(q => q.Id == Guid.Parse(emod.Id!))
                            .Include(q => q.ContentAttachments)
                            .Include(q => q.ModuleAssessment!).ThenInclude(q => q.AssessmentQuestions)
                            .Include(q => q.ModuleAssessment!).ThenInclude(q => q.AssessmentSetting!)
                            .FirstOrDefaultAsync();

                            if (currentModule != null)
                            {
                                currentModule.Title = emod.Title;
                                currentModule.Index = emod.Index;
                                currentModule.MainContent = emod.MainContent;

                                // Advanced trainings take the copy, read-aloud and watermark flags
                                // from each module. Other types copy the training-level flags onto
                                // every module.
                                if (request.TrainingType == TrainingTypeSimpleAdvncEnum.Advanced)
                                {
                                    currentModule.CanCopy = emod.CanCopy;
                                    currentModule.CanReadAloud = emod.CanReadAloud;
                                    currentModule.HasWatermark = emod.HasWatermark;
                                }
                                else
                                {
                                    currentModule.CanCopy = request.CanCopy;
                                    currentModule.CanReadAloud = request.CanReadAloud;
                                    currentModule.HasWatermark = request.HasWatermark;
                                }


                                // Update existing attachments
                                var currentModuleAttachments = await _context.ContentAttachments.Where(q => q.TrainingModuleId == currentModule.Id).ToListAsync();

                                // Attachments that carry an Id are the ones to keep. Any stored
                                // attachment of this module whose Id is not in this list is
                                // deleted.
                                var emodAttachments = emod.Attachments?.Where(x => !string.IsNullOrEmpty(x.Id))?.ToList() ?? new List<UpdateContentAttachmentRequest>();
                                var requestIds = emodAttachments.Select(x => Guid.Parse(x.Id!)).ToList();

                                var attachmentsToDelete = currentModuleAttachments.Where(m => !requestIds.Contains(m.Id)).ToList();
                                if (attachmentsToDelete.Any())
                                {
                                    _context.ContentAttachments.RemoveRange(attachmentsToDelete);
                                    await _context.SaveChangesAsync();
                                }


                                // Update existing embed links
                                var currentModuleEmbedLinks = await _context.EmbedLinks.Where(q => q.TrainingModuleId == currentModule.Id).ToListAsync();
                                // Same rule as attachments: stored embed links missing from the
                                // request's Id list are removed.
                                var emodEmbedLinksToUpdate = emod.EmbedLinks?.Where(x => !string.IsNullOrEmpty(x.Id))?.ToList() ?? new List<UpdateModuleEmbedLinks>();


                                var requestIdsEmbedLinks = emodEmbedLinksToUpdate.Select(x => Guid.Parse(x.Id!)).ToList();
                                var embedLinkToDelete = currentModuleEmbedLinks.Where(m => !requestIdsEmbedLinks.Contains(m.Id)).ToList();
                                if (embedLinkToDelete.Any())
                                {
                                    _context.EmbedLinks.RemoveRange(embedLinkToDelete);
                                    await _context.SaveChangesAsync();
                                }

                                // Update existing assessment
                                var currentModuleAssessments = await _context.Assessments.Where(q => q.TrainingModuleId == currentModule.Id && q.AssessmentType == 0).ToListAsync();

                                // With no assessment in the request, every such assessment is
                                // deleted. Otherwise all but the one matching the request's Id are
                                // deleted, so a request assessment with Guid.Empty removes them
                                // all and a new one is created below.
                                var requestModuleAssessment = emod.Assessment == null ? currentModuleAssessments.ToList() :
                                    currentModuleAssessments.Where(dx => emod.Assessment.Id != dx.Id).ToList();

                                if (requestModuleAssessment.Any())
                                {
                                    await DeleteAssessmentsSafelyAsync(requestModuleAssessment);
                                }

                                // A Guid.Empty Id marks the request's assessment as new. It is
                                // remembered here and created only after the updates below have
                                // run.
                                var assessmentToCreate = ((emod.Assessment != null) && (emod.Assessment.Id == Guid.Empty)) ? emod?.Assessment : null;


                                //The ordering of our executions is very important. Don't change any of the order.

                                //Here we will handle saving of attachments
                                if (emodAttachments?.Count > 0)
                                {
                                    // Attachments that already exist are updated first; the ones
                                    // without an Id are then created for this module.
                                    await UpdateAttachment(emodAttachments);
                                }

                                //Here we will handle saving of newly attachments
                                if (emod?.Attachments?.Any(x => string.IsNullOrEmpty(x.Id)) == true)
                                {
                                    // Only request attachments without an Id reach
                                    // CreateAttachment, with the current module's Id.
                                    var attach = emod.Attachments.Where(x => string.IsNullOrEmpty(x.Id)).ToList() ?? new List<UpdateContentAttachmentRequest>();
                                    await CreateAttachment(attach!, currentModule.Id);
                                }

                                if (emodEmbedLinksToUpdate?.Count > 0)
                                {
                                    await UpdateEmbedLinks(emodEmbedLinksToUpdate);
                                }

                                //Here we will handle saving newly created embeded links
                                if (emod?.EmbedLinks?.Any(x => string.IsNullOrEmpty(x.Id) && x.Link != null) == true)
                                {
                                    var embedLinks = emod.EmbedLinks.Where(x => string.IsNullOrEmpty(x.Id) && x.Link != null).ToList() ?? new List<UpdateModuleEmbedLinks>();
                                    await CreateEmbedLinks(embedLinks, currentModule.Id);
                                }


                                // Consist of newly assessments
                                if (emod.Assessment != null)
                                    await UpdateAssessments(emod.Assessment);


                                // Creation uses the parent Id as owner and the session user as
                                // actor, the same pair passed for new modules.
                                if (assessmentToCreate != null)
                                    await CreateAssessments(assessmentToCreate, currentModule.Id, parentId, userInfo.Id);
                            }
                        }

                        // Commits the scalar changes made to the reloaded modules in this loop.
                        if (updateModuleRequests.Count > 0)
                            await _context.SaveChangesAsync();

                        if (newModuleRequests.Count > 0)
                        {
                            foreach (var nmod in newModuleRequests)
                            {
                                // Modules without an Id are created from scratch, and a blank
                                // MainContent is stored as null.
                                var newModule = new TrainingModule
                                {
                                    Title = nmod.Title,
                                    Index = nmod.Index,
                                    TrainingId = training.Id,
                                    MainContent = !string.IsNullOrWhiteSpace(nmod.MainContent) ? nmod.MainContent : null
                                };

                                if (request.TrainingType == TrainingTypeSimpleAdvncEnum.Advanced)
                                {
                                    newModule.CanCopy = nmod.CanCopy;
                                    newModule.CanReadAloud = nmod.CanReadAloud;
                                    newModule.HasWatermark = nmod.HasWatermark;
                                }
                                else
                                {
                                    newModule.CanCopy = request.CanCopy;
                                    newModule.CanReadAloud = request.CanReadAloud;
                                    newModule.HasWatermark = request.HasWatermark;
                                }

                                _context.TrainingModules.Add(newModule);

                                if (nmod.Attachments?.Count > 0)
                                {
                                    var path = _configuration["FilePaths:ModuleContentFiles"];
                                    foreach (var attach in nmod.Attachments)
                                    {
                                        var mresult = await AddContentAttachmentAsync(newModule.Id, path!, attach.ContentFileBase64, attach.ContentFileName, attach.Size, attach.ExtensionType, attach.CanPrint, attach.CanDownload, false, true);
                                        // A non-null result from the attachment helper is returned
                                        // to the caller at once, ending the update. Modules and
                                        // changes saved before this point stay in place.
                                        if (mresult != null)
                                            return mresult;
                                    }
                                }

                                // Saves the module and its attachments before embed links and an
                                // assessment are added for it.
                                await _context.SaveChangesAsync();

                                if (nmod.EmbedLinks?.Count > 0)
                                {
                                    // Embed links on a new module need both Link and Title.
                                    // Entries missing either are skipped without an error.
                                    var embedLinks = nmod.EmbedLinks
                                        .Where(e => !string.IsNullOrEmpty(e.Link) && !string.IsNullOrEmpty(e.Title))
                                        .Select(e => new EmbedLink
                                        {
                                            TrainingModuleId = newModule.Id,
                                            Title = e.Title,
                                            Link = e.Link
                                        }).ToList();
                                    // These links are saved by the SaveChangesAsync that follows
                                    // the loop.
                                    await _context.EmbedLinks.AddRangeAsync(embedLinks);
                                }

                                if (nmod.Assessment != null)
                                    await CreateAssessments(nmod.Assessment, newModule.Id, parentId, userInfo.Id);
                            }

                            await _context.SaveChangesAsync();
                        }
                    }
                }

                // Uploaded trainings use only the first stored module and the first module in the
                // request; any further modules on either side are ignored.
                if (training.InitiatedType == TrainingInitiatedTypeEnum.Uploaded)
                {

                    if (training.Modules != null && training.Modules.Count > 0)
                    {
                        var emod = training.Modules.FirstOrDefault();

                        if (emod != null)
                        {
                            // The single module's title follows the training's title, not the
                            // module title in the request.
                            emod.Title = request.Title;
                        }

                        var emods = request.Modules?.FirstOrDefault();

                        if (emod != null && emods != null)
                        {

                            var modAssmts = await _context.Assessments.Where(q => q.TrainingModuleId == emod.Id && q.AssessmentType == 0).ToListAsync();
                            // Same assessment rule as for created trainings: everything of
                            // AssessmentType 0 except the requested Id is deleted, and all of them
                            // when the request has no assessment.
                            var requestedModuleAssessments = emods.Assessment == null ? modAssmts.ToList() :
                                modAssmts.Where(dx => emods.Assessment.Id != dx.Id).ToList();
                            if (requestedModuleAssessments.Any())
                            {
                                await DeleteAssessmentsSafelyAsync(requestedModuleAssessments);
                            }

                            var assessmentToManage = ((emods.Assessment != null) && (emods.Assessment.Id == Guid.Empty)) ? emods?.Assessment : null;


                            // Update existing embed links
                            var currentModuleEmbedLinks = await _context.EmbedLinks.Where(q => q.TrainingModuleId == emod.Id).ToListAsync();
                            var emodEmbedLinksToUpdate = emods.EmbedLinks?.Where(x => !string.IsNullOrEmpty(x.Id))?.ToList() ?? new List<UpdateModuleEmbedLinks>();
                            var requestIdsEmbedLinks = emodEmbedLinksToUpdate.Select(x => Guid.Parse(x.Id!)).ToList();
                            // Stored embed links of the module that the request no longer lists by
                            // Id are deleted and saved here.
                            var embedLinkToDelete = currentModuleEmbedLinks.Where(m => !requestIdsEmbedLinks.Contains(m.Id)).ToList();
                            if (embedLinkToDelete.Any())
                            {
                                _context.EmbedLinks.RemoveRange(embedLinkToDelete);
                                await _context.SaveChangesAsync();
                            }


                            // Update existing attachments
                            var currentModuleAttachments = await _context.ContentAttachments.Where(q => q.TrainingModuleId == emod.Id).ToListAsync();
                            var emodAttachments = emods.Attachments?.Where(x => !string.IsNullOrWhiteSpace(x.Id))?.ToList() ?? new List<UpdateContentAttachmentRequest>();
                            var requestIds = emodAttachments.Select(x => Guid.Parse(x.Id!)).ToList();


                            // The main content attachment is kept out of this deletion list, so it
                            // survives even though the request never lists it by Id.
                            var attachmentsToDelete = currentModuleAttachments.Where(x => !x.IsMainContentAttachment)
                            .Where(m => !requestIds.Contains(m.Id)).ToList();

                            //Handle new attachment

                            if (request.MainAttachment != null)
                            {

                                //There was an edit in main attachment, so the previous main attachment is deleted to keep space used.
                                var checkForMainAttachment = currentModuleAttachments.Where(x => x.IsMainContentAttachment).ToList();
                                // The old main attachment is only queued for deletion when a
                                // replacement arrives, so there is never a state with two main
                                // attachments.
                                if (checkForMainAttachment.Count > 0)
                                    attachmentsToDelete.AddRange(checkForMainAttachment);


                                var attachRequest = request.MainAttachment;
                                var newAttachment = new ContentAttachment()
                                {
                                    TrainingModuleId = emod.Id,
                                    ContentFileName = !string.IsNullOrWhiteSpace(attachRequest.ContentFileName) ? attachRequest.ContentFileName : null,
                                    Size = attachRequest.Size,
                                    ExtensionType = attachRequest.ExtensionType,
                                    IsMainContentAttachment = true,
                                    CanPrint = attachRequest.CanPrint,
                                    CanDownload = attachRequest.CanDownload
                                };

                                // The file is uploaded only when base64 content is present.
                                // Otherwise the new main attachment is saved with no ContentPath.
                                if (!string.IsNullOrWhiteSpace(attachRequest.ContentFileBase64))
                                {
                                    var path = _configuration["FilePaths:ModuleContentFiles"];
                                    var customFileName = $"{Guid.NewGuid()}_{Path.GetFileName(attachRequest.ContentFileName)}";
                                    var generatedFilePath = Path.Combine(path!, customFileName);

                                    dynamic trainingCoverImage = await _fileStorage.UploadBase64FileAsync(attachRequest.ContentFileBase64, generatedFilePath);
                                    // As with the cover image, only the dynamic Status is checked,
                                    // and anything other than 200 ends the update with a bad
                                    // request.
                                    if (trainingCoverImage.Status != 200)
                                    {
                                        return ApiResult.ResponseBadRequest("Failed to upload main attachment, Please try again!");
                                    }
                                    newAttachment.ContentPath = generatedFilePath;

                                    generatedFilePath = null;
                                }


                                // The new main attachment is tracked now and written by the save
                                // below, together with the deletions.
                                _context.ContentAttachments.Add(newAttachment);
                            }





                            // Deletion of removed and replaced attachments is saved before any
                            // attachment is updated or added.
                            if (attachmentsToDelete.Any())
                            {
                                _context.ContentAttachments.RemoveRange(attachmentsToDelete);
                                await _context.SaveChangesAsync();

                            }

                            // Holds the request attachments without an Id; these are the ones
                            // added as new files further down.
                            var emodAttachmentsToUpdate = emods.Attachments?.Where(q => string.IsNullOrWhiteSpace(q.Id)).ToList() ?? new List<UpdateContentAttachmentRequest>();

                            // Update existing embed links
                            if (emodEmbedLinksToUpdate?.Count > 0)
                            {
                                await UpdateEmbedLinks(emodEmbedLinksToUpdate);
                            }
                            //Here we will handle saving newly created embeded links
                            if (emods.EmbedLinks?.Any(x => string.IsNullOrEmpty(x.Id)) == true)
                            {
                                var embedLinks = emods.EmbedLinks.Where(x => string.IsNullOrEmpty(x.Id)).ToList() ?? new List<UpdateModuleEmbedLinks>();
                                await CreateEmbedLinks(embedLinks, emod.Id);
                            }

                            // Update existing attachments
                            if (emodAttachments?.Count > 0)
                            {
                                await UpdateAttachment(emodAttachments);
                            }

                            // Consist of newly assessments
                            var eassessments = emods.Assessment != null && emods.Assessment.Id != Guid.Empty ? emods.Assessment : null;
                            if (eassessments != null)
                                await UpdateUploadedAssessments(eassessments);

                            if (emodAttachmentsToUpdate?.Count > 0)
                            {
                                var path = _configuration["FilePaths:ModuleContentFiles"];
                                foreach (var attach in emodAttachmentsToUpdate)
                                {
                                    // The attachment helper is called with the final flag false
                                    // here, where new modules on created trainings pass true.
                                    var mresult = await AddContentAttachmentAsync(emod.Id, path!, attach.ContentFileBase64, attach.ContentFileName, attach.Size, attach.ExtensionType, attach.CanPrint, attach.CanDownload, false, false);
                                    if (mresult != null)
                                        return mresult;
                                }
                            }

                            // Creation runs after all deletions and updates, so an older
                            // assessment removed above cannot clash with the new one.
                            if (assessmentToManage != null)
                                await CreateAssessments(assessmentToManage, emod.Id, parentId, userInfo.Id);
                        }


                    }



                }


                //Before saving let's save the training history
                await InsertHistory(id, request.Version, previousVersion, request.RevisionType, request.RevisionSummary, request.RequiresReAssessment, type, userInfo, parentId, training);




                // After all changes are saved, check if re-assessment is required
                var arequest = _context.AssignedTrainings
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.AssignedAssessmentAttempts)
                .Include(q => q.Training)
                .ThenInclude(q => q!.UpdatedBy)
                .Include(q => q.AssignedTo)
                .Where(q => q.TrainingId == training.Id);

				// Loads every assignment of this training with its modules, assessments and
				// attempts, plus the training, its updater and the assignee, so the resets below
				// work on tracked entities.
				var assignedTrainings = await arequest.ToListAsync();

				if (assignedTrainings.Any())
				{
					var updatedVersion = request.Version;
					bool requiresReAssessment = request.RequiresReAssessment;
					// Only a Material revision counts as a version update. Other revision types
					// only copy the new version onto assignments.
					bool isVersionUpdate = (request.RevisionType == TrainingRevisionType.Material);

					// Mutations
					foreach (var atraining in assignedTrainings)
					{
						if (isVersionUpdate)
						{
							// A material revision makes learners start the training again,
							// whatever progress they had.
							atraining.ProgressStatus = TrainingProgressStatus.NotStarted;
						}

						// Every assignment takes the request's version, including ones whose
						// progress is not reset.
						atraining.Version = updatedVersion;

						// Reset attestation only for version updates
						if (isVersionUpdate)
						{
							// Attested becomes ExpiredAttested; every other attestation status is
							// left as it is.
							atraining.AttestationStatus = atraining.AttestationStatus == AttestationStatusEnum.Attested ? AttestationStatusEnum.ExpiredAttested : atraining.AttestationStatus;
						}

						// Reset module + assessment state when assessment retake is required (only on version update)
						if (isVersionUpdate && requiresReAssessment)
						{
							// Assessment state is reset only when the revision is Material and the
							// request asks for re-assessment.
							atraining.AssignedAssessmentProgressStatus = TrainingProgressStatus.NotStarted;

							if (atraining.AssignedModules != null)
							{
								if (request.RevisionType == TrainingRevisionType.Material)
								{
									// Gathers the attempts of every assessment in this assignment
									// so they are deleted with the next save.
									var assessemntRecords = atraining.AssignedModules.Where(am => am.AssignedAssessments != null).SelectMany(am => am.AssignedAssessments!).Where(aa => aa.AssignedAssessmentAttempts != null).SelectMany(aa => aa.AssignedAssessmentAttempts!).ToList();
									if (assessemntRecords.Any())
									{
										_context.AssignedAssessmentAttempts.RemoveRange(assessemntRecords);
									}
								}

								foreach (var module in atraining.AssignedModules)
								{
									module.Status = TrainingProgressStatus.NotStarted;
									// AssessmentStatus is cleared to null instead of being set to
									// a value, so the module shows no assessment result until the
									// learner tries again.
									module.AssessmentStatus = null;

									if (module.AssignedAssessments != null)
									{
										foreach (var assessment in module.AssignedAssessments)
										{
											assessment.ProgressStatus = TrainingProgressStatus.NotStarted;
											assessment.AssessmentStatus = null;
											if (assessment.AssignedAssessmentAttempts != null)
												assessment.AssignedAssessmentAttempts = null;
										}
									}
								}
							}
						}

						// The event is attached to the assignment entity and only for material
						// revisions.
						if (isVersionUpdate)
						{
							//Send notification to user via event
							atraining.AddDomainEvent(new TrainingUpdated(atraining));
						}

					}

					// The assignments, their modules and their assessments are each marked as
					// updated so that all the resets above are written by one save.
					_context.AssignedTrainings.UpdateRange(assignedTrainings);
					_context.AssignedTrainingModules.UpdateRange(assignedTrainings.SelectMany(at => at.AssignedModules ?? Enumerable.Empty<AssignedTrainingModule>()));
					_context.AssignedAssessments.UpdateRange(assignedTrainings.SelectMany(at => at.AssignedModules ?? Enumerable.Empty<AssignedTrainingModule>()).SelectMany(am => am.AssignedAssessments ?? Enumerable.Empty<AssignedAssessment>()));

					await _context.SaveChangesAsync();

                    // Create reattestation notification for learners whose attestation has expired.
                    foreach (var atraining in assignedTrainings.Where(at => at.AttestationStatus == AttestationStatusEnum.ExpiredAttested))
                    {
                        // Each notification has its own try, so one failure is logged and neither
                        // stops the others nor fails the update, which is already saved.
                        try
                        {
                            var t = atraining.Training;
                            var categoryMeta = t is not null
                                ? _metadataFactory.GetMetadata(t.Category)
                                : null;
                            // Trainings in the HippaPolicies category notify under the HIPAA
                            // compliance module; all others use training management.
                            var moduleType = t is not null && t.Category == TrainingCategoryEnum.HippaPolicies
                                ? NotificationModuleEnum.HipaaCompliance
                                : NotificationModuleEnum.TrainingManagement;

                            await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                            {
                                UserId = atraining.AssignedToId,
                                NotificationType = SystemNotificationTypeEnum.PolicyVersionUpdateReattestation,
                                Module = moduleType,
                                Audience = NotificationAudienceEnum.User,
                                Title = "Policy version updated – reattestation required",
                                Description = $"A policy or procedure you had attested to has been updated. Please review and reattest: \"{t?.Title ?? "Training"}\".",
                                Priority = NotificationPriorityEnum.High,
                                TriggeringEvent = "TrainingVersionUpdateReattestation",
                                AssociatedItemType = categoryMeta?.AssociatedItemType ?? "Policy",
                                AssociatedItemId = t?.Id,
                                AssociatedItemTitle = t?.Title,
                                Labels = new List<string> { "Reattestation", "Policy" }
                            });
                        }
                        catch (Exception nex)
                        {
                            // Logged with the assignment Id so a notification that failed can be
                            // traced.
                            _logger.LogError(nex, "Failed to send reattestation notification for AssignedTraining {AssignedTrainingId}", atraining.Id);
                        }
                    }
                }


                var catRequest = request.CategoryIds;
                // A null list leaves category links as they are, an empty list removes all of
                // them, and a non-empty list replaces them.
                if (catRequest != null)
                {
                    var categorys = await _context.TrainingCategories.Where(tc => tc.TrainingId == id).ToListAsync();
                    if (categorys.Any())
                    {
                        _context.TrainingCategories.RemoveRange(categorys);
                    }

                    if (catRequest.Any())
                    {
                        var allerValid = await _context.Categories.Where(c => catRequest.Contains(c.Id) && !c.IsDeleted).ToListAsync();
                        // The Ids are checked again here, but training and assignment changes are
                        // already saved when this returns a bad request.
                        if (allerValid.Count != catRequest.Count)
                        {
                            return ApiResult.ResponseBadRequest("One or more category IDs are invalid.");
                        }

                        var trainingCat = catRequest.Select(categoryId => new TrainingCategory
                        {
                            TrainingId = id,
                            CategoryId = categoryId,
                        }).ToList();
                        // One link row is added per requested Id, and the removals and additions
                        // are saved together.
                        await _context.TrainingCategories.AddRangeAsync(trainingCat);
                    }
                    await _context.SaveChangesAsync();
                }

                // The draft and scheduled responses return before the closing SaveChangesAsync
                // below.
                if (request.IsDraft)
                {
                    return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been updated as draft successfully!");
                }

                if (request?.ScheduledAt != null)
                {
                    // Formats as day without a leading zero, full month name and four-digit year,
                    // using the current culture's month names.
                    var sDate = request.ScheduledAt!.Value.ToString("d MMMM, yyyy");
                    return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been scheduled to be published at '{sDate}'!");
                }

                // Only the published path reaches this last save.
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"You have successfully update training '{request!.Title}'");
            }
            catch (Exception ex)
            {
                // Any exception from any step is logged with the training Id and type. Changes
                // saved before it happened are not rolled back here.
                _logger.LogError(ex, "UpdateTrainingAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, ex.Message);
                // The inner exception's message is preferred because database errors usually carry
                // the useful detail there.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }


    }


}
