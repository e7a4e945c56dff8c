/*
 * Creates training records from admin upload requests. Each method reads the performing user from
 * the claim set, and usually the user's policy, then rejects a title already used for the same
 * type and policy. It uploads module and attachment files to storage right away, while module,
 * attachment, assignment and certificate rows are only staged on the shared unit of work. For work
 * training, each assignee gets a new storage path, a queue message sent through MediatR and a
 * TrainingCollections row; other categories stage a TrainingCertificate instead. The rows reach
 * the database only when SaveChangeAsync is followed by CommitAsync.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Extensions;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Models;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Constants;
using elralin.Infrastructure.Services.AzureStorage;
using elralin.Infrastructure.Services.Claims;
using elralin.Infrastructure.Services.Emails;
using elralin.Infrastructure.UnitOfWork.UnitOfWorks;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService(IUnitOfWork unitOfWork,
        IMapper _mapper,
        IClaimSet _claimSet,
        IStorageService _storageService,
        IEmailService _emailService,
        ISender _sender) : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// The type argument chooses between the work path (storage, queue message, collection row)
        /// and the certificate path for each assignee, and SelfCreated chooses whether the
        /// assignees are just the caller or request.UserIds.
        /// </summary>
        public async Task<ApiResult> UploadTrainingHandlerAsync(UploadTrainingRequest request, TrainingCategoryEnum type)
        {
            var userData = await _claimSet.GetPerformingUserAsync();

            var userPolicy = await _claimSet.GetPolicyUserAsync();

            // TypeId must be a valid GUID string, or Guid.Parse throws before any duplicate check
            // happens.
            var title = await unitOfWork.TrainingRepository.GetAll()
                .Where(x => x.TypeId == Guid.Parse(request.TypeId)
                && x.UserPolicyId == userPolicy.Id
                && x.Title == request.Title)
                .Select(x => x.Title)
                .FirstOrDefaultAsync();

            // With no match, title is null and the method goes on.
            if (title == request.Title) return ApiResult.CreateFailed(ResponseConstants.TitleExist);

            // The lifted comparison is false when Content is null, so a null Content passes this
            // check and only an empty array is rejected.
            if (request.Content?.Length <= 0)
                return ApiResult.CreateFailed(ResponseConstants.NoTrainingModule);

            // The training gets its Id here, before it is saved, so the attachment, certificate
            // and collection rows below can reference training.Id. A null DueInDays becomes 0
            // through Convert.ToInt32.
            var training = new Training
            {
                Id = Guid.NewGuid(),
                Title = request.Title,
                TypeId = Guid.Parse(request.TypeId),
                CategoryId = Guid.Parse(request.CategoryId),
                DueInDays = Convert.ToInt32(request.DueInDays),
                TrainingModuleCount = request.TrainingModuleCount,
                UserPolicyId = userPolicy.Id,
                CreatedById = userData.Id,
                LastUpdatedById = userData.Id,
                OriginalTrainingId = null!,
                Status = TrainingStatus.Published.ToString()
            };

            List<string>? staffs;

            // A self-created training is marked Manual and assigned only to the caller, whatever
            // UserIds holds.
            if (request.SelfCreated)
            {
                training.Source = TrainingEnum.Manual.ToString();

                staffs = new List<string> { userData.Id.ToString() };
            }
            else
            {
                training.Source = request.Source;

                // Each entry must be a GUID string, because it is parsed for the user lookup and
                // for the assignment rows.
                staffs = request.UserIds;
            }

            if (request.Content != null)
            {
                foreach (var mod in request.Content)
                {
                    // Module paths take the form CategoryId/Title/timestamp, the same scheme used
                    // for the per-staff storage paths below.
                    var fileName = $"{request.CategoryId}/{request.Title}/{GenerateTimestamp.ToFileName()}";

                    // This counts the entries that share this entry's Module and have a SubModule.
                    // With (A,null), (A,s1), (A,s2), (B,null), every A entry gets 2 and B gets 0.
                    // Each entry, sub-module entries included, produces its own TrainingModule.
                    var contentCount = request.Content?
                        .Where(x =>
                        x.Module == mod.Module
                        && x.SubModule != null).ToList();

                    // The upload happens at once, while the database rows wait for SaveChangeAsync
                    // at the end.
                    var stream = await _storageService.UploadFileAsync(mod.File!, fileName);

                    // The module is linked through the Training navigation to the in-memory
                    // training, not by key.
                    var trainingModule = new TrainingModule
                    {
                        Module = mod.Module,
                        Path = $"{fileName}",
                        SubModuleCount = contentCount?.Count,
                        Title = request.Title,
                        Training = training
                    };

                    await unitOfWork.TrainingModuleRepository.AddAsync(trainingModule);
                }
            }

            if (request.TrainingAttachments!.Count > 0)
            {
                foreach (var att in request.TrainingAttachments)
                {
                    // Attachment paths use only the title, with no category segment.
                    var fileName = $"{request.Title}/Attachments/{GenerateTimestamp.ToFileName()}";

                    var stream = await _storageService.UploadFileAsync(att.File!, fileName);

                    // The Id is set explicitly so the mapping row created next can refer to it.
                    var trainingAttachment = new TrainingAttachment
                    {
                        AttachmentPath = fileName,
                        Id = Guid.NewGuid(),
                    };

                    await unitOfWork.TrainingAttachmentRepository.AddAsync(trainingAttachment);

                    await unitOfWork.TrainingAttachmentMappingRepository.AddAsync(
                        new TrainingAttachmentMapping
                        {
                            TrainingAttachmentId = trainingAttachment.Id,
                            TrainingId = training.Id,
                        });
                }
            }

            if (staffs.Count > 0)
            {
                // Collection rows are gathered here and added in one AddRangeAsync call. For
                // non-work types the list stays empty.
                var trainings = new List<TrainingCollections>();

                foreach (var staff in staffs)
                {
                    // FirstAsync throws when no user has this id, which ends the method before
                    // either save below.
                    var user = await unitOfWork.UserRepository.GetAll()
                        .Where(x => x.Id == Guid.Parse(staff))
                        .FirstAsync();

                    var path = $"{request.CategoryId}/{request.Title}/{GenerateTimestamp.ToFileName()}";

                    // Each assignee gets a separate storage location under a fresh timestamped
                    // path.
                    await _storageService.CreateTrainingStorage(path);

                    if (type == TrainingCategoryEnum.Work)
                    {
                        // The anonymous payload carries the staff id, the storage path, the whole
                        // request and the training id under those member names.
                        var dataToPublish =
                            new
                            {
                                staff,
                                path,
                                request,
                                trainingId = training.Id,
                            };

                        // The message is sent before SaveChangeAsync, so at send time the
                        // trainingId refers to a training that is not yet persisted.
                        await _sender.Send(new PublishMessageRequest
                        {
                            Content = dataToPublish,
                            ProjectId = QueueConstants.ProjectId,
                            TopicId = QueueConstants.TrainingTopicId
                        });

                        // This records that the caller assigned the training to this staff member
                        // at the path just created.
                        trainings.Add(new TrainingCollections
                        {
                            Title = request.Title,
                            AssignedById = userData.Id,
                            AssignedToId = Guid.Parse(staff),
                            Action = TrainingAction.Add.ToString(),
                            Path = path,
                            TrainingId = training.Id,
                        });
                    }
                    else
                    {
                        // A certificate row starts with an empty RefNo for the assignee.
                        var training_certificate = new TrainingCertificate
                        {
                            CaretedById = userData.Id,
                            TrainingId = training.Id,
                            RefNo = string.Empty,
                            UserId = Guid.Parse(staff)
                        };

                        var trainingCertificate = await unitOfWork.TrainingCertificateRepository.AddAsync(training_certificate);
                    }
                }

                await unitOfWork.TrainingCollectionRepository.AddRangeAsync(trainings);
            }

            // The training is staged after its dependents, and all of them are written by the
            // single SaveChangeAsync below.
            await unitOfWork.TrainingRepository.AddAsync(training);

            await unitOfWork.SaveChangeAsync();

            await unitOfWork.CommitAsync();

            // The history entry is saved and committed in a second round, so if this part fails,
            // the training from the first commit remains.
            var recordHistory = new TrainingHistory
            {
                TrainingId = training.Id,
                Action = TrainingAction.Add.ToString(),
                CreatedById = userData.Id,
                LastUpdatedById = userData.Id,

            };

            await unitOfWork.TrainingHistoryRepository.AddAsync(recordHistory);

            await unitOfWork.SaveChangeAsync();

            await unitOfWork.CommitAsync();

            return ApiResult.CreateSuccess(true);
        }

        /// <summary>
        /// Uses a caller-supplied Training entity, which is staged with AddAsync at the end, so it
        /// is expected not to be tracked yet. Files are uploaded for each module entry, then each
        /// id in module.UserIds is assigned.
        /// </summary>
        public async Task<ApiResult> UploadTrainingWithModule(UploadTrainingModuleRequest module, Training training)
        {
            var userData = await _claimSet.GetPerformingUserAsync();

            // The same variable holds each module path and then each per-staff path. Only the last
            // value assigned is in scope at the end.
            string? path = null;

            if (module.Content.Count() > 0)
            {
                foreach (var mod in module.Content)
                {
                    path = $"{module.CategoryId}/{module.Title}/{GenerateTimestamp.ToFileName()}";

                    // This Where is lazy and is evaluated by Count() when the module is built. It
                    // counts the entries with the same Module and a non-null SubModule.
                    var subMods = module.Content
                        .Where(x => x.Module == mod.Module && x.SubModule != null);

                    await _storageService.UploadFileAsync(mod.File!, path);

                    var trainingModule = new TrainingModule
                    {
                        Module = mod.Module,
                        Path = $"{path}",
                        SubModuleCount = subMods?.Count(),
                        Title = module.Title,
                        Training = training
                    };

                    await unitOfWork.TrainingModuleRepository.AddAsync(trainingModule);
                }
            }

            // Each id is parsed as a GUID and must match an existing user, or FirstAsync throws.
            foreach (var staff in module.UserIds!)
            {
                var user = await unitOfWork.UserRepository.GetAll()
                    .Where(x => x.Id == Guid.Parse(staff))
                    .FirstAsync();

                path = $"{module.CategoryId}/{module.Title}/{GenerateTimestamp.ToFileName()}";

                await _storageService.CreateTrainingStorage(path);

                // The work check compares the request's string Type with the enum member name, an
                // ordinal and case-sensitive match.
                if (module.Type == TrainingCategoryEnum.Work.ToString())
                {
                    // Unlike the request-based handler, the payload carries only selected module
                    // fields (attachments, due date, category, content, title, type) together with
                    // the staff id, path and training id.
                    var dataToPublish =
                        new
                        {
                            staff,
                            path,

                            module = new
                            {
                                module.Attachments,
                                module.DueDate,
                                module.CategoryId,
                                module.Content,
                                module.Title,
                                module.TypeId,
                            },

                            trainingId = training.Id,
                        };

                    await _sender.Send(new PublishMessageRequest
                    {
                        Content = dataToPublish,
                        ProjectId = QueueConstants.ProjectId,
                        TopicId = QueueConstants.TrainingTopicId
                    });

                    TrainingCollections collections = new TrainingCollections
                    {
                        Title = module.Title,
                        AssignedById = userData.Id,
                        AssignedToId = Guid.Parse(staff),
                        Action = TrainingAction.Add.ToString(),
                        Path = path,
                        TrainingId = training.Id,
                    };

                    // Each collection row is staged on its own inside the loop rather than in one
                    // range.
                    await unitOfWork.TrainingCollectionRepository.AddAsync(collections);
                }
                else
                {
                    var training_certificate = new TrainingCertificate
                    {
                        CaretedById = userData.Id,
                        TrainingId = training.Id,
                        RefNo = string.Empty,
                        UserId = Guid.Parse(staff)
                    };

                    var trainingCertificate = await unitOfWork.TrainingCertificateRepository.AddAsync(training_certificate);
                }
            }

            await unitOfWork.TrainingRepository.AddAsync(training);

            await unitOfWork.SaveChangeAsync();

            await unitOfWork.CommitAsync();

            return ApiResult.CreateSuccess(true);
        }

        /// <summary>
        /// A null Content returns "Upload failed" at the end, an empty Content returns
        /// NoTrainingModule, and any other Content creates the training with the status given in
        /// the request.
        /// </summary>
        public async Task<ApiResult> UploadWorkTrainingAsync(UploadTrainingRequest request)
        {
            var userData = await _claimSet.GetPerformingUserAsync();

            var policy = await _claimSet.GetPolicyUserAsync();

            // AnyAsync is enough here because only the existence of a same-titled training in this
            // type and policy matters.
            bool trainingExist = await unitOfWork.TrainingRepository.GetAll()
                .AnyAsync(x => x.TypeId == Guid.Parse(request.TypeId)
                && x.UserPolicyId == policy.Id
                && x.Title == request.Title);

            if (trainingExist) return ApiResult.CreateFailed(ResponseConstants.TitleExist);

            if (request.Content != null)
            {
                if (request.Content.Length <= 0)
                    return ApiResult.CreateFailed(ResponseConstants.NoTrainingModule);

                var training = new Training
                {
                    Id = Guid.NewGuid(),
                    Title = request.Title,
                    TypeId = Guid.Parse(request.TypeId),
                    CategoryId = Guid.Parse(request.CategoryId),
                    DueInDays = Convert.ToInt32(request.DueInDays),
                    TrainingModuleCount = request.TrainingModuleCount,
                    UserPolicyId = policy.Id,
                    CreatedById = userData.Id,
                    LastUpdatedById = userData.Id,
                    OriginalTrainingId = null!,
                    Status = request.Status
                };

                foreach (var mod in request.Content)
                {
                    // Work modules use a different layout:
                    // Title/Training_Modules/CategoryId-timestamp.
                    var fileName = $"{request.Title}/Training_Modules/{request.CategoryId}-{GenerateTimestamp.ToFileName()}";

                    var contentCount = request.Content?
                        .Where(x =>
                        x.Module == mod.Module
                        && x.SubModule != null).ToList();

                    // Entries without a file create no module row, but they still count toward the
                    // SubModuleCount of other entries with the same Module.
                    if (mod.File is not null)
                    {
                        var stream = await _storageService.UploadFileAsync(mod.File!, fileName);

                        var trainingModule = new TrainingModule
                        {
                            Module = mod.Module,
                            Path = $"{fileName}",
                            SubModuleCount = contentCount!.Count,
                            Title = request.Title,
                            Training = training
                        };

                        await unitOfWork.TrainingModuleRepository.AddAsync(trainingModule);
                    }
                }

                if (request.TrainingAttachments!.Count() > 0)
                {
                    foreach (var att in request.TrainingAttachments)
                    {
                        // The attachment rows are staged before the file is uploaded, and the
                        // stored path is the same string passed to the upload.
                        var filePath = $"{request.Title}/Attachments/{GenerateTimestamp.ToFileName()}";

                        var trainingAttachment = new TrainingAttachment
                        {
                            AttachmentPath = filePath,
                        };

                        await unitOfWork.TrainingAttachmentRepository.AddAsync(trainingAttachment);

                        await unitOfWork.TrainingAttachmentMappingRepository.AddAsync(
                            new TrainingAttachmentMapping
                            {
                                TrainingAttachmentId = trainingAttachment.Id,
                                TrainingId = training.Id,
                            });

                        var stream = await _storageService.UploadFileAsync(att.File!, filePath);
                    }
                }

                // UserIds is required here. Each id gets its own storage path, queue request and
                // collection row.
                foreach (var userId in request.UserIds!)
                {
                    var path = $"{request.CategoryId}/{request.Title}/{GenerateTimestamp.ToFileName()}";

                    await _storageService.CreateTrainingStorage(path);

                    // The queue request is a list with exactly one item, so every user is
                    // published in a separate PublishDataToQueueRequest marked as Work.
                    var data = new List<AddTrainingToQueueRequest>
                        {
                            new AddTrainingToQueueRequest
                            {
                                // CategoryId, DueInDays and TypeId are passed on as the request
                                // gives them, not parsed, while UserId is parsed to a Guid.
                                CategoryId = request.CategoryId,
                                DueInDays = request.DueInDays,
                                Path = path,
                                Title = request.Title,
                                TrainingId = training.Id,
                                TypeId = request.TypeId,
                                UserId = Guid.Parse(userId)
                            }
                        };

                    await _sender.Send(new PublishDataToQueueRequest
                    {
                        Data = data,
                        Type = TrainingCategoryEnum.Work
                    });

                    var collections = new TrainingCollections
                    {
                        Title = request.Title,
                        AssignedById = userData.Id,
                        AssignedToId = Guid.Parse(userId),
                        Action = TrainingAction.Add.ToString(),
                        Path = path,
                        TrainingId = training.Id
                    };

                    await unitOfWork.TrainingCollectionRepository.AddAsync(collections);
                }

                // The training, its modules, attachments and collections are persisted together by
                // the save and commit that follow.
                await unitOfWork.TrainingRepository.AddAsync(training);

                await unitOfWork.SaveChangeAsync();

                await unitOfWork.CommitAsync();

                return ApiResult.CreateSuccess(true);
            }

            return ApiResult.CreateFailed("Upload failed");
        }

        /// <summary>
        /// The certificate flow has no attachments, per-user storage or queue messages. It uploads
        /// modules into the "training" bucket directory and stages one certificate per user.
        /// </summary>
        public async Task<ApiResult> UploadCertificateTraining(UploadTrainingRequest request)
        {
            var userData = await _claimSet.GetPerformingUserAsync();

            var policy = await _claimSet.GetPolicyUserAsync();

            // This existence check goes through the repository's own AnyAsync rather than through
            // GetAll.
            var training_exist = await unitOfWork.TrainingRepository.AnyAsync(x => x.TypeId == Guid.Parse(request.TypeId)
             && x.UserPolicyId == policy.Id
              && x.Title == request.Title);

            if (training_exist == true) return ApiResult.CreateFailed(ResponseConstants.TitleExist);

            if (request.Content != null)
            {
                // Content is already known to be non-null here, so this only rejects an empty
                // array.
                if (request.Content?.Length <= 0)
                    return ApiResult.CreateFailed(ResponseConstants.NoTrainingModule);

                var training = new Training
                {
                    Id = Guid.NewGuid(),
                    Title = request.Title,
                    TypeId = Guid.Parse(request.TypeId),
                    CategoryId = Guid.Parse(request.CategoryId),
                    DueInDays = Convert.ToInt32(request.DueInDays),
                    TrainingModuleCount = request.TrainingModuleCount,
                    UserPolicyId = policy.Id,
                    CreatedById = userData.Id,
                    LastUpdatedById = null!,
                    OriginalTrainingId = null!,
                    Status = request.Status
                };

                foreach (var mod in request.Content)
                {
                    var fileName = $"{request.CategoryId}/{request.Title}/{GenerateTimestamp.ToFileName()}";

                    var contentCount = request.Content?
                        .Where(x =>
                        x.Module == mod.Module
                        && x.SubModule != null).ToList();

                    // bucketDir is passed by name in its own position, so fileName is still the
                    // third positional argument.
                    var stream = await _storageService.UploadFileAsync(mod.File!, bucketDir: "training", fileName);

                    TrainingModule trainingModule = new()
                    {
                        Module = mod.Module,
                        Path = $"{fileName}",
                        SubModuleCount = contentCount!.Count,
                        Title = request.Title,
                        Training = training
                    };

                    await unitOfWork.TrainingModuleRepository.AddAsync(trainingModule);
                }

                // UserIds is required. Each id is parsed to a Guid for the certificate's UserId,
                // with no user lookup.
                foreach (var staff in request.UserIds!)
                {
                    TrainingCertificate training_certificate = new()
                    {
                        CaretedById = userData.Id,
                        TrainingId = training.Id,
                        RefNo = string.Empty,
                        UserId = Guid.Parse(staff)
                    };

                    var trainingCertificate = await unitOfWork.TrainingCertificateRepository.AddAsync(training_certificate);
                }

                await unitOfWork.TrainingRepository.AddAsync(training);

                await unitOfWork.SaveChangeAsync();

                await unitOfWork.CommitAsync();

                return ApiResult.CreateSuccess(true);
            }

            return ApiResult.CreateFailed("Upload failed");
        }

        /// <summary>
        /// Each file is read into memory to detect its MIME type, and is always uploaded under
        /// Title/Attachments/timestamp. Attachment and mapping rows are created only when the type
        /// is recognized, and one save and commit runs after the loop.
        /// </summary>
        public async Task<ApiResult> UploadTrainingAttachmentAsync(List<UploadAttachmentRequest> requests, Training training)
        {
            var userData = await _claimSet.GetPerformingUserAsync();

            var trainingAttachments = new List<TrainingAttachment>();

            foreach (var request in requests)
            {
                // The using declaration disposes each file's stream at the end of its loop
                // iteration.
                using var stream = request.File!.OpenReadStream();

                // The buffer is sized to the whole stream, so the whole file is held in memory for
                // type detection.
                var fileBytes = new byte[stream.Length];

                await stream.ReadAsync(fileBytes, 0, (int)stream.Length);

                // The MIME type comes from the file's bytes, not its name. Null means the content
                // was not recognized.
                var mimeType = FileMimeTypesExtensions.GetMimeType(fileBytes);

                var fileName = $"{training.Title}/Attachments/{GenerateTimestamp.ToFileName()}";

                // The upload happens before the MIME check, so files with an unrecognized type are
                // still stored but get no database rows.
                await _storageService.UploadAttachment(attachmentFile: request.File,
                bucketDir: "training", fileName);

                if (mimeType is not null)
                {
                    var trainingAttachment = new TrainingAttachment
                    {
                        AttachmentPath = fileName,
                    };

                    await unitOfWork.TrainingAttachmentRepository.AddAsync(trainingAttachment);

                    await unitOfWork.TrainingAttachmentMappingRepository.AddAsync(
                       new TrainingAttachmentMapping
                       {
                           TrainingAttachmentId = trainingAttachment.Id,
                           TrainingId = training.Id,
                       });

                    // Each recognized attachment is also gathered into trainingAttachments, a list
                    // local to this call.
                    trainingAttachments.Add(trainingAttachment);
                }
            }

            // Save and commit run even when no rows were staged, for example when requests is
            // empty or no file type was recognized.
            await unitOfWork.SaveChangeAsync();

            await unitOfWork.CommitAsync();

            return ApiResult.CreateSuccess(true);
        }
    }
}
