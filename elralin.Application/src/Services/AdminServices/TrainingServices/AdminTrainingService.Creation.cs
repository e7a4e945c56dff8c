/*
 * Creates a training record of the given category from an admin request, together with its
 * modules, embed links, content attachments, module assessments and category links. The request is
 * validated, the caller is resolved to a user row and an owning parent id, and the training's
 * flags are set by what the category's metadata supports. A cover image, if any, is uploaded
 * before a database transaction opens; modules are then saved one at a time, and categories are
 * added with a final save and commit. After the commit, the stored training is reloaded with its
 * related data and passed to InsertHistory as the initial "v1.0" revision, and a message matching
 * draft, scheduled or created is returned.
 */
using Google;
using Google.Cloud.Storage.V1;
using Google.Apis.Storage.v1;
using Google.Apis.Storage.v1.Data;


using MediatR;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

using System.Linq.Expressions;


namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Failures from helpers come back as a non-null ApiResult and are returned at once;
        /// unexpected exceptions are logged and turned into a server-error result by the catch
        /// block.
        /// </summary>
        public async Task<ApiResult> CreateAsync(CreateTrainingRequest request, TrainingCategoryEnum type)
        {
            try
            {
                //validate request
                await request.ValidateAsync();
                // Validation runs before any lookup or upload, so a bad request causes no side
                // effects.
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                //get current user info
                var userInfo = _currentUser.GetCurrentUser();
                //check if user is valid
                var userValidation = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo!.Id);
                // The session id must match a stored user row; if no row matches, the result is
                // unauthorized before anything is written.
                if (userValidation == null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                //get parentId from current user info
                var parentId = await _extractParent.GetParentIdAsync(userInfo!.Id);

                //Create training entity
                var garroRening = new Training
                {
                    UserId = parentId,
                    CreatedById = userInfo.Id,
                    TrainingType = request.TrainingType,
                    Title = request.Title,
                    Category = type,
                    Duration = string.IsNullOrWhiteSpace(request.Duration) ? "" : request.Duration!,
                    CanCopy = request.CanCopy,
                    HasWatermark = request.HasWatermark,
                    CanReadAloud = request.CanReadAloud,
                    IsTrainingDownloadEnabled = request.IsTrainingDownloadEnabled,
                    IsCertificateAttestationDownloadEnabled = request.IsCertificateAttestationDownloadEnabled,
                    InitiatedType = TrainingInitiatedTypeEnum.Created,
                    Version = "v1.0"
                };

                if (!string.IsNullOrWhiteSpace(request.Description))
                {
                    garroRening.Description = request.Description;
                }

                // Certificate support takes precedence: attestation fields are looked at only when
                // the category's metadata does not support certificates.
                if (_metadataFactory.GetMetadata(type).SupportsCertificate)
                {
                    garroRening.HasCertificate = request.HasCertificate;

                    if (request?.HasCertificate == true)
                    {
                        // The certificate must match both the requested id and the owning
                        // parentId, so a certificate owned by another parent is not linked.
                        var getCertificate = await _context.TrainingCertificates.FirstOrDefaultAsync(q =>
                            q.Id == request.TrainingCertificateId &&
                            q.UserId == parentId);

                        if (getCertificate != null)
                        {
                            // The certificate is linked to the new training here but saved only by
                            // a later SaveChangesAsync; if the certificate is not found under
                            // parentId, it stays unlinked and TrainingCertificateId is not
                            // set.
                            garroRening.TrainingCertificateId = request.TrainingCertificateId;
                            getCertificate.TrainingId = garroRening.Id;
                            _context.TrainingCertificates.Update(getCertificate);
                        }
                    }
                }
                else if (_metadataFactory.GetMetadata(type).SupportsAttestation)
                {
                    // Choosing an attestation clears the certificate flag and CertificateId, so
                    // the training ends up with an attestation and no certificate.
                    if (request.HasAttestation == true)
                    {
                        garroRening.HasCertificate = false;
                        garroRening.CertificateId = null;
                        garroRening.HasAttestation = true;
                        garroRening.AttestationText = request.AttestationText;
                    }
                    else
                    {
                        garroRening.HasAttestation = false;
                    }
                }

                //Change status of training based off of request
                if (request.IsDraft)
                {
                    // Draft wins over scheduling: when IsDraft is true, a ScheduledAt in the
                    // request is ignored and not stored.
                    garroRening.Status = TrainingStatusEnum.Draft;
                }
                else if (request.ScheduledAt != null)
                {
                    garroRening.ScheduledAt = request.ScheduledAt;
                    garroRening.Status = TrainingStatusEnum.Scheduled;
                }

                // Cover images are saved under the configured folder with a fresh GUID prefix. For
                // example, an upload named "photo.png" is stored as "<folder>/<guid>_photo.png".
                // Path.GetFileName keeps only the last segment of the client-supplied name.
                string? savePath = null;
                if (request.CoverImage != null)
                {
                    var getPath = _configuration["FilePaths:TrainingCoverImage"]!;
                    var newId = Guid.NewGuid();
                    var coverFileName = Path.GetFileName(request.CoverImage.FileName);
                    savePath = Path.Combine(getPath, $"{newId}_{coverFileName}");

                    dynamic uploadResult = await _fileStorage.UploadFileAsync(
                        request.CoverImage,
                        savePath);
                    // The upload result is read dynamically; any Status other than 200 returns a
                    // bad request before the transaction opens, so no database rows exist yet.
                    if(uploadResult.Status != 200)
                        return ApiResult.ResponseBadRequest("Failed to upload cover image, Please try again!");
                    
                    // The stored cover path is the same relative path passed to the storage call.
                    garroRening.CoverImage = savePath;
                    savePath = null;
                    
                }

                // The transaction spans every per-module save and the final save, so all rows of
                // the training commit together at the CommitAsync below.
                await using var transaction = await _context.Database.BeginTransactionAsync();

                _context.Trainings.Add(garroRening);

                if (request.Modules != null && request.Modules.Any())
                {
                    // Modules are handled in ascending Index order, so they are saved in that
                    // order. Index values are copied as sent and are not checked for duplicates or
                    // gaps.
                    foreach (var rawRequest in request.Modules.OrderBy(q => q.Index))
                    {
                        //create new module at a time
                        var newModule = new TrainingModule();
                        // Relies on garroRening.Id being set before SaveChangesAsync; the module,
                        // links, attachments and certificate all copy this key while the training
                        // is only tracked, not saved.
                        newModule.TrainingId = garroRening.Id;
                        newModule.Title = rawRequest.Title;
                        newModule.Index = rawRequest.Index;
                        newModule.MainContent = rawRequest.MainContent;

                        // Advanced trainings take copy, read-aloud and watermark settings from
                        // each module request; any other training type copies the training-level
                        // settings onto every module.
                        if (request.TrainingType == TrainingTypeSimpleAdvncEnum.Advanced)
                        {
                            newModule.CanCopy = rawRequest.CanCopy;
                            newModule.CanReadAloud = rawRequest.CanReadAloud;
                            newModule.HasWatermark = rawRequest.HasWatermark;

                        }
                        else
                        {
                            newModule.CanCopy = request.CanCopy;
                            newModule.CanReadAloud = request.CanReadAloud;
                            newModule.HasWatermark = request.HasWatermark;
                        }

                        _context.TrainingModules.Add(newModule);

                        //create embedlinks for module if any
                        if (rawRequest.EmbedLinks?.Count > 0)
                        {
                            // Links missing a title or a link are dropped without error. For
                            // example, three links where one has an empty Title yield two
                            // EmbedLink rows.
                            var getEmbedLinks = rawRequest.EmbedLinks
                                .Where(e => !string.IsNullOrEmpty(e.Link) &&
                                            !string.IsNullOrEmpty(e.Title))
                                .Select(e => new EmbedLink
                                {
                                    TrainingModuleId = newModule.Id,
                                    Title = e.Title!,
                                    Link = e.Link!
                                })
                                .ToList();
                            await _context.EmbedLinks.AddRangeAsync(getEmbedLinks);
                        }

                        //Create ContentAttachments
                        if (rawRequest.Attachments != null && rawRequest.Attachments.Count > 0)
                        {
                            string? getContentPath;
                            getContentPath = _configuration["FilePaths:ModuleContentFiles"]!;

                            foreach (var contentRequest in rawRequest.Attachments)
                            {
                                // Each attachment is handled in turn; the first one for which the
                                // helper returns a result stops the whole creation with that
                                // result.
                                var addAttachment = await AddContentAttachmentAsync(
                                    newModule.Id,
                                    getContentPath,
                                    contentRequest.ContentFileBase64,
                                    contentRequest.ContentFileName!,
                                    contentRequest.Size,
                                    contentRequest.ExtensionType,
                                    contentRequest.CanPrint,
                                    contentRequest.CanDownload,
                                    false);

                                if (addAttachment != null)
                                    return addAttachment;
                            }
                        }

                        //Create assessment from assessment request in training module
                        if (rawRequest.Assessment != null)
                        {
                            // The assessment is tied to the module, owned by parentId and credited
                            // to the caller. A non-null result is treated as a failure and
                            // returned.
                            var validateAssessment = await CreateAssessmentsFromModuleAssessmentAsync(
                                rawRequest.Assessment,
                                newModule.Id,
                                parentId,
                                userInfo.Id);

                            if (validateAssessment != null)
                                return validateAssessment;
                        }
                        // Saves once per module inside the transaction; an early return disposes
                        // the transaction uncommitted, so no partial training is kept in the
                        // database.
                        await _context.SaveChangesAsync();
                    }
                }

                //create training category relationship 
                if (request.CategoryIds != null && request.CategoryIds.Any())
                {
                    // Only categories that exist and are not deleted are counted, and the count
                    // must equal the number of ids sent. For example, ids [A, A] match one row, so
                    // 1 ≠ 2 and the request is rejected; a soft-deleted id is rejected the same
                    // way.
                    var validCategoriesCount = await _context.Categories
                        .Where(c => request.CategoryIds.Contains(c.Id) && !c.IsDeleted)
                        .ToListAsync();

                    if (validCategoriesCount.Count != request.CategoryIds.Count)
                    {
                        return ApiResult.ResponseBadRequest("One or more category IDs are invalid.");
                    }

                    var getCategories = request.CategoryIds
                        .Select(categoryId => new TrainingCategory
                        {
                            TrainingId = garroRening.Id,
                            CategoryId = categoryId
                        })
                        .ToList();

                    // One link row is made per requested id, after the check above has passed.
                    await _context.TrainingCategories.AddRangeAsync(getCategories);
                }

                // This save stores the category links and, when there are no modules, the training
                // itself and any linked certificate update; CommitAsync then makes all earlier
                // module saves permanent.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();

                // The reload reads the committed training with its modules, assessments
                // (questions, answers and settings) and its team, user, department and location
                // assignments. It matches on parentId, id and category, and this graph is passed
                // to InsertHistory as the revision snapshot.
                var getTraining = await _context.Trainings
                        .Include(q => q.Modules!)
                            .ThenInclude(q => q.EmbedLinks)
                        .Include(q => q.Modules!)
                            .ThenInclude(q => q.ContentAttachments)
                        .Include(q => q.Modules!)
                            .ThenInclude(q => q.ModuleAssessment)
                            .ThenInclude(q => q!.AssessmentQuestions!)
                            .ThenInclude(q => q.QuestionAnswers)
                        .Include(q => q.Modules!)
                            .ThenInclude(q => q.ModuleAssessment)
                            .ThenInclude(q => q!.AssessmentSetting)
                        .Include(q => q.TeamTrainings)
                            .ThenInclude(q => q.Team)
                        .Include(q => q.UserTrainings)
                            .ThenInclude(q => q.User)
                        .Include(q => q.DepartmentTrainings)
                            .ThenInclude(q => q.Department)
                        .Include(q => q.LocationTrainings)
                            .ThenInclude(q => q.Location)
                        .FirstOrDefaultAsync(q => 
                            q.UserId == parentId && 
                            q.Id == garroRening.Id && 
                            q.Category == type);
                // The history entry is written after the commit, so it is outside the transaction
                // that stored the training.
                await InsertHistory(garroRening.Id, "v1.0", null, TrainingRevisionType.Initial, "", false, type, userInfo, parentId, getTraining!);


                // Messages follow the same priority as the status above: draft first, then
                // scheduled, otherwise created.
                if (request.IsDraft)
                    return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been saved as draft successfully!");

                if (request?.ScheduledAt != null)
                {
                    var dateScheduled = request.ScheduledAt.Value.ToString("d MMMM, yyyy"); // e.g. 12 March, 2025
                    return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been scheduled to be published at '{dateScheduled}'!");
                }

                return ApiResult.ResponseSuccess($"Your training '{request.Title}' has been created successfully!");
            }
            catch (Exception ex)
            {
                // The training category is logged as a structured property next to the exception.
                _logger.LogError(ex,
                    "CreateAsync failed for Type {Type}: {Message}",
                    type,
                    ex.Message);
                // The innermost single level is preferred: when the exception wraps another, the
                // wrapped exception's message is returned, which is often the database error
                // raised during SaveChangesAsync.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
