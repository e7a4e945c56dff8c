/*
 * Creates an uploaded training from an admin request. It validates the request, resolves the
 * signed-in user and the parent account that will own the training, and builds the Training entity
 * with sharing flags, certificate or attestation settings, status and an optional cover image.
 * Modules are then written in Index order inside one database transaction, each with embed links,
 * file attachments and an optional assessment; the first module also takes the request's main
 * attachment. Helper calls signal failure by returning a non-null ApiResult, which ends the method
 * before the commit, and any exception is logged and turned into a server-error result.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    public async Task<ApiResult> UploadTrainingAsync(UploadTrainingRequest request, TrainingCategoryEnum type)
    {
        try
        {
            // Validation runs before any lookup or write, so an invalid request returns bad
            // request with the validator's errors and changes nothing.
            await request.ValidateAsync();

            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            // The session's user Id must still match a user row; if none is found the method
            // returns unauthorized before building anything.
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");


            // The training is owned by the parent Id returned here (UserId), while CreatedById
            // keeps the acting user, so the certificate lookup below is matched against the parent
            // and not the caller.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var garroRening = new Training
            {
                UserId = parentId,
                TrainingType = request.TrainingType,
                CreatedById = userInfo.Id,
                Title = request.Title,
                CanCopy = request.CanCopy,
                HasWatermark = request.HasWatermark,
                CanReadAloud = request.CanReadAloud,
                IsTrainingDownloadEnabled = request.IsTrainingDownloadEnabled,
                IsCertificateAttestationDownloadEnabled = request.IsCertificateAttestationDownloadEnabled,
                Category = type,
                InitiatedType = TrainingInitiatedTypeEnum.Uploaded,
                Version = "v1.0"
            };

            // set description
            if (!string.IsNullOrWhiteSpace(request.Description))
                garroRening.Description = request.Description;

            // certificate
            if (_metadataFactory.GetMetadata(type).SupportsCertificate)
            {
                // HasCertificate is copied as requested, but a certificate Id is linked only when
                // a certificate with that Id exists under the parent account; otherwise the
                // training keeps the flag with no linked certificate.
                garroRening.HasCertificate = request.HasCertificate;
                if (request.HasCertificate == true)
                {
                    var existingCertificate = await _context.TrainingCertificates
                        .FirstOrDefaultAsync(q => q.Id == request.TrainingCertificateId && q.UserId == parentId);
                    if (existingCertificate != null)
                    {
                        garroRening.TrainingCertificateId = request.TrainingCertificateId;
                        // This reads garroRening.Id before the training has been added or saved,
                        // so the certificate gets whatever Id the entity holds at construction.
                        existingCertificate.TrainingId = garroRening.Id;
                        _context.TrainingCertificates.Update(existingCertificate);
                    }
                }
            }
            else if (_metadataFactory.GetMetadata(type).SupportsAttestation)
            {
                // Attestation — no certificate involved
                garroRening.HasCertificate = false;
                // This branch runs only when the category lacks certificate support, so a category
                // supporting both takes the certificate path above and never sets attestation
                // fields.
                garroRening.CertificateId = null;
                garroRening.HasAttestation = request.HasAttestation;
                // Attestation text is copied only when HasAttestation is true; otherwise it stays
                // unset even if the request supplied it.
                if (request.HasAttestation == true)
                    garroRening.AttestationText = request.AttestationText;
            }

            // set the training status : either draft, publish or schedule.
            if (request.IsDraft)
            {
                // Draft wins over scheduling, so a draft request that also has ScheduledAt keeps
                // Draft status and gets no ScheduledAt. If neither is set, Status keeps the
                // entity's default.
                garroRening.Status = TrainingStatusEnum.Draft;
            }
            else if (request.ScheduledAt != null)
            {
                garroRening.ScheduledAt = request.ScheduledAt;
                garroRening.Status = TrainingStatusEnum.Scheduled;
            }

            if (request.CoverImage != null)
            {
                var trainingCoverImagePath = _configuration["FilePaths:TrainingCoverImage"];
                // Path.GetFileName drops any directory part of the client file name and the GUID
                // prefix keeps names distinct, so "img/cover.png" becomes "{guid}_cover.png" under
                // the configured folder. A missing FilePaths:TrainingCoverImage setting makes
                // Path.Combine throw, which the catch turns into a server error.
                var staffCertificationFile = $"{Guid.NewGuid()}_{Path.GetFileName(request.CoverImage.FileName)}";
                var staffCertificationFileName = Path.Combine(trainingCoverImagePath, staffCertificationFile);

                // The result is dynamic, so Status is bound at runtime. Any value other than 200
                // stops with bad request before the transaction opens and before anything is
                // saved.
                dynamic uploadFile = await _fileStorage.UploadFileAsync(request.CoverImage, staffCertificationFileName, null);

                if (uploadFile.Status != 200)
                    return ApiResult.ResponseBadRequest("Failed to upload cover image, Please try again!");

                garroRening.CoverImage = staffCertificationFileName;

                staffCertificationFileName = null;
            }


            // Because the transaction is declared with await using, it is disposed on every exit,
            // and each early return or exception after this point reaches disposal without
            // CommitAsync.
            await using var transaction = await _context.Database.BeginTransactionAsync();

            // Add only marks the training for insert; when there are no modules it is written by
            // the final SaveChangesAsync.
            _context.Trainings.Add(garroRening);

            bool isFirstModule = true;

            if (request.Modules is not null && request.Modules.Any())
            {
                // OrderBy is stable, so modules sharing an Index keep their request order, and the
                // first module in this order is the one that receives the main attachment.
                var sortedModules = request.Modules.OrderBy(q => q.Index);

                if (sortedModules.Count() > 0)
                {
                    foreach (var module in sortedModules)
                    {
                        var newModule = new TrainingModule
                        {
                            TrainingId = garroRening.Id,
                            Title = "Default"
                        };

                        // Advanced trainings take the copy, read-aloud and watermark flags from
                        // each module; every other training type copies the training-level flags
                        // onto all of its modules.
                        if (request.TrainingType == TrainingTypeSimpleAdvncEnum.Advanced)
                        {
                            newModule.CanCopy = module.CanCopy;
                            newModule.CanReadAloud = module.CanReadAloud;
                            newModule.HasWatermark = module.HasWatermark;
                        }
                        else
                        {
                            newModule.CanCopy = request.CanCopy;
                            newModule.CanReadAloud = request.CanReadAloud;
                            newModule.HasWatermark = request.HasWatermark;
                        }

                        _context.TrainingModules.Add(newModule);

                        if (module.EmbedLinks?.Count > 0)
                        {
                            // Null link or title values are stored as empty strings rather than
                            // null.
                            var embedLinks = module.EmbedLinks.Select(link => new EmbedLink
                            {
                                TrainingModuleId = newModule.Id,
                                Link = link.Link ?? "",
                                Title = link.Title ?? ""
                            }).ToList();

                            await _context.EmbedLinks.AddRangeAsync(embedLinks);
                        }

                        // main module attachments, only for the first module
                        if (isFirstModule && request.MainAttachment != null)
                        {
                            // The flag is cleared only when a main attachment exists, so the main
                            // attachment is added at most once, to the first module.
                            isFirstModule = false;

                            var mainAttachment = request.MainAttachment;
                            var attachmentPath = _configuration["FilePaths:ModuleContentFiles"];

                            // The main attachment passes true as the ninth argument where module
                            // attachments pass false. The helper returns null on success.
                            var uploadMainAttachmentStatus = await AddContentAttachmentAsync(
                                newModule.Id,
                                attachmentPath,
                                mainAttachment.ContentFileBase64,
                                mainAttachment.ContentFileName,
                                mainAttachment.Size,
                                mainAttachment.ExtensionType,
                                mainAttachment.CanPrint,
                                mainAttachment.CanDownload,
                                true,
                                false);

                            // A non-null result means the upload failed. Returning here leaves
                            // the transaction uncommitted, so earlier saves are rolled back.
                            if (uploadMainAttachmentStatus is not null)
                                return uploadMainAttachmentStatus; // failed

                        }

                        if (module.Attachments != null && module.Attachments.Count > 0)
                        {
                            string? attachmentPath = _configuration["FilePaths:ModuleContentFiles"];
                            foreach (var attachment in module.Attachments)
                            {
                                // Attachments are uploaded one at a time; the first failure
                                // returns at once, leaving later attachments unprocessed and the
                                // transaction uncommitted.
                                var uploadAttachmentStatus = await AddContentAttachmentAsync(
                                    newModule.Id,
                                    attachmentPath, attachment.ContentFileBase64,
                                    attachment.ContentFileName,
                                    attachment.Size,
                                    attachment.ExtensionType,
                                    attachment.CanPrint,
                                    attachment.CanDownload,
                                    false,
                                    false);

                                if (uploadAttachmentStatus is not null)
                                    return uploadAttachmentStatus; // failed
                            }

                            attachmentPath = null;
                        }

                        // This save writes the module, its links and its attachments before the
                        // assessment is built from the module Id.
                        await _context.SaveChangesAsync();

                        // generate assessment for the module
                        if (module.Assessment is not null)
                        {
                            // The assessment is created for the parent account and the acting
                            // user, and a non-null response ends the upload.
                            var resp = await CreateAssessmentsFromUploadModuleAssessmentAsync(
                                module.Assessment, newModule.Id, parentId, userInfo.Id);
                            if (resp is not null)
                                return resp; // failed
                        }


                        // Each module is saved within the shared transaction. A later module's
                        // failure rolls back earlier ones.
                        await _context.SaveChangesAsync();

                    }
                }
            }

            // The commit is reached only after every module iteration has finished without an
            // early return.
            await _context.SaveChangesAsync();
            await transaction.CommitAsync();

            // The draft message is checked first, matching the status rule above, so a draft that
            // also carries ScheduledAt is reported as a draft.
            if (request.IsDraft)
                return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been saved as draft successfully!");

            if (request?.ScheduledAt != null)
            {
                // The date is formatted as the day without a leading zero, the full month name in
                // the current culture, a comma and a four-digit year.
                var newDate = request.ScheduledAt.Value.ToString("d MMMM, yyyy");
                return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been scheduled to be published at '{newDate}'!");
            }

            return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been created successfully!");
        }
        catch (Exception ex)
        {
            // Both the exception and the training category are written to the log.
            _logger.LogError(ex, "UploadTrainingAsync failed for Type {Type}: {Message}", type, ex.Message);
            // Details are logged above; the client receives a general message.
            return ApiResult.ResponseServerError("An unexpected error occurred while uploading the training. Please try again.");
        }
    }
}
