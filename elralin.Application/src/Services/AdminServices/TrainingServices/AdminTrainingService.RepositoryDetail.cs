/*
 * Builds the detailed admin view of one training in the current session's organization. The
 * training is loaded first, and every later lookup keys off its ids. Profile images of the
 * journey's creator, reviewer and linkage person, and each module attachment, are resolved in two
 * steps: a repository gives an optional storage link, then Google Cloud storage is asked for that
 * object so its size and content type can be reported. A published-assessment check and a
 * shareable-link lookup come next. Everything is then assembled into a single
 * TrainingDetailResponse, with several nested parts built as anonymous objects.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using elralin.Application.Event.UserEvents;
using elralin.Application.Interfaces.AdminInterfaces.AccountInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.AssessmentInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.JourneyInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.UserInterfaces.AccountInterfaces;
using elralin.Application.Interfaces.UserInterfaces.TrainingInterfaces;
using elralin.Application.Services.UserServices;
using elralin.Application.BackgroundJobs;
using elralin.Application.Common;
using elralin.Application.Request.TrainingRequest;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.JourneyAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Filters;
using elralin.Infrastructure.Providers.Interface;
using elralin.Shared.Common;
using elralin.Shared.Enums.Account;
using elralin.Shared.Enums.Identity;
using elralin.Shared.Enums.Journey;
using elralin.Shared.Enums.Training;
using elralin.Shared.Requests.Audit2;
using elralin.Shared.Services.Auditing;
using static elralin.Shared.Services.Common.EnumToDatabaseStringHelper;
using Newtonsoft.Json;
using FluentEmail.Core;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService(ITrainingRepository trainingRepository, IAdminUserRepository userRepository,
        IReportRepository reportRepository,IImageBackgroundQueue imageQueue,IPdfBackgroundQueue queue,
        ITrainingDocumentRepository trainingDocumentRepository, IUnitOfWork unitOfWork, IGoogleCloudService googleCloudService,
        IAssessmentRepository assessmentRepository, IAssessmentQuestionRepository assessmentQuestionRepository, ISessionContext sessionContext, IFluentEmail fluentEmail,
        IConfirmationRepository confirmationRepository, IAdminJourneyRepository adminJourneyRepository, IPublicationRepository publicationRepository, IUserService userService, IPolicyRepository policyRepository)
            : BaseService(unitOfWork, sessionContext), IAdminTrainingService
    {
        /// <summary>
        /// Returns NotFound when the training is missing; otherwise returns Success with the full
        /// detail. The type argument is only used to look up the shareable link.
        /// </summary>
        public async Task<ApiResult<TrainingDetailResponse>> GetTrainingById(Guid id, TrainingCategoryEnum type)
        {
            // The lookup is scoped by SessionContext.OrganizationId, so an id belonging to another
            // organization comes back null and is reported as NotFound rather than leaking data.
            var data = await trainingRepository.GetByIdAsync(SessionContext.OrganizationId, id);
            if (data == null) return ApiResult<TrainingDetailResponse>.NotFound();

            // GetUrl yields a nullable link, and HasValue tells whether the person has a stored
            // image. The storage check below uses the training's OrganizationId, not the person's.
            var ownerLink = await userRepository.GetUrl(data.Journey.PersonCreated.OrganizationId, data.Journey.PersonCreatedId, data.CreatedBy);
            // Without a link no storage call is made and the image data stays null, so the owner's
            // ImageName and ImageType become null and ImageSize becomes 0 in the response.
            var owner_imageData = ownerLink.HasValue ? await googleCloudService.ObjectExists(data.OrganizationId, ownerLink.Value) : null;

            // The reviewer is optional. When it is absent, default for the nullable link has no
            // value, so the storage check below is skipped and every reviewer image field falls
            // back to null or 0.
            var reviewerLink = data.Journey.Reviewer != null ? await userRepository.GetUrl(data.Journey.Reviewer.OrganizationId, data.Journey.ReviewerId, data.CreatedBy) : default;
            var reviewer_imageData = reviewerLink.HasValue ? await googleCloudService.ObjectExists(data.OrganizationId, reviewerLink.Value) : null;

            var linkage = await userRepository.GetUrl(data.Journey.Linkage.OrganizationId, data.Journey.LinkageId, data.CreatedBy);
            var linkage_imageData = linkage.HasValue ? await googleCloudService.ObjectExists(data.OrganizationId, linkage.Value) : null;

            // Only assessments in Published status count, so a training with draft assessments
            // alone reports IsAssessment as false.
            var hasAssessment = await assessmentRepository.IsExist(x => x.TrainingId == data.Id && x.Status == ActiveStatus.Published);

            var modules = new List<TrainingDetailModulesResponse>();

            // Soft-deleted modules are filtered out here. Sequence is copied as stored, so any
            // ordering for display comes from that value, not from this loop.
            foreach (var module in data.TrainingModules.Where(e => !e.IsDeleted))
            {
                var response = new TrainingDetailModulesResponse
                {
                    Id = module.Id,
                    Name = module.Name,
                    Sequence = module.Sequence,
                    ContentAttachment = []
                };

                // Deleted attachments are skipped. Each remaining attachment costs two awaited
                // calls in turn, a link lookup and a storage check, so a module with 5 attachments
                // makes 10 sequential round trips.
                foreach (var attachment in module.ContentAttachments.Where(e => !e.IsDeleted).ToList())
                {
                    // Attachment links are resolved against the training's organization and the
                    // attachment's TrainingDocumentId.
                    var attachment_link = await trainingDocumentRepository.GetUrl(data.OrganizationId, attachment.TrainingDocumentId);
                    var attachment_imageData = attachment_link.HasValue ? await googleCloudService.ObjectExists(data.OrganizationId, attachment_link.Value) : null;

                    // Size and content type come from the storage object. With no link, or a link
                    // whose object lookup returns null, FileSize is 0 and ContentType is null.
                    response.ContentAttachment.Add(new TrainingDetailAttachmentResponse
                    {
                        Id = attachment.Id,
                        FileSize = attachment_link.HasValue ? attachment_imageData != null ? attachment_imageData.Size : 0 : 0,
                        ContentType = attachment_link.HasValue ? attachment_imageData != null ? attachment_imageData.ContentType : null : null,
                    });

                }

                // A module with no live attachments is still added, carrying the empty
                // ContentAttachment list set above.
                modules.Add(response);
            }

            // Uses the requested id and the session organization; after the lookup above succeeds,
            // this id equals data.Id.
            var shareableLink = await assessmentRepository.GetSharableLink(type, SessionContext.OrganizationId, id);

            // Assembles the response. The cover ImageSize depends only on CheckSum being present,
            // while ImageType also requires CoverFileId, so a cover with a checksum but no file id
            // reports a size with a null type. LearningObjective is null when there is no
            // objectives file. A ReviewDueDate equal to DateTime.MinValue is treated as unset and
            // rendered as an empty ValueString. Reviewer text fields become empty strings when
            // there is no reviewer. LearningTopics is null when Topics is null. ShowRecordLearning
            // is filled from ShowResultToLearner.
            return ApiResult<TrainingDetailResponse>.Success(new TrainingDetailResponse()
            {
                Id = data.Id,
                Title = data.Title,
                Description = data.Description,
                Category = new
                {
                    TypeName = data.TrainingCategory,
                    TypeDescription = data.TrainingCategory.ToDescription()
                },
                Image = new
                {
                    Name = data.CoverImageName,
                    ImageSize = data.CheckSum != null ? data.CheckSum.Size : 0,
                    ImageType = data.CoverFileId.HasValue ? data.CheckSum != null ? data.CheckSum.ContentType : null : null
                },
                LearningObjective = data.ObjectivesFile != null ? new
                {
                    Name = data.ObjectivesFile.FileName,
                    ObjectiveTitle = data.ObjectivesTitle,
                    FileSize = data.ObjectivesFile.FileId.HasValue ? data.ObjectivesFile.CheckSum != null ? data.ObjectivesFile.CheckSum.Size : 0 : 0,
                    ContentType = data.ObjectivesFile.FileId.HasValue ? data.ObjectivesFile.CheckSum != null ? data.ObjectivesFile.CheckSum.ContentType : null : null
                } : null,
                IsStagedJourney = data.IsStagedJourney,
                Status = new
                {
                    Status = data.Status,
                    StatusDescription = data.Status.ToDescription()
                },
                Linkage = data.Linkage == null ? null : new
                {
                    name = data.Linkage.Name,
                    id = data.Linkage.Id,
                },
                Owner = new
                {
                    FullName = data.Journey.PersonCreated.FirstName + " " + data.Journey.PersonCreated.LastName,
                    LastName = data.Journey.PersonCreated.LastName,
                    FirstName = data.Journey.PersonCreated.FirstName,
                    WorkEmail = data.Journey.PersonCreated.WorkEmail,
                    MobileNumber = data.Journey.PersonCreated.MobileNumber,
                    PersonalEmail = data.Journey.PersonCreated.PersonalEmail,
                    MiddleName = data.Journey.PersonCreated.MiddleName,
                    ImageName = ownerLink.HasValue ? data.Journey.PersonCreated.FileCheckSum.FileName : null,
                    ImageSize = ownerLink.HasValue ? owner_imageData != null ? owner_imageData.Size : 0 : 0,
                    ImageType = ownerLink.HasValue ? owner_imageData != null ? owner_imageData.ContentType : null : null,
                },
                Review = new
                {
                    DueDate = new { Value = data.ReviewDueDate, ValueString = data.ReviewDueDate == DateTime.MinValue ? "" : data.ReviewDueDate.ToString() },
                    FullName = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.FirstName + " " + data.Journey.Reviewer.LastName,
                    MiddleName = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.MiddleName,
                    FirstName = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.FirstName,
                    LastName = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.LastName,
                    WorkEmail = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.WorkEmail,
                    MobileNumber = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.MobileNumber,
                    PersonalEmail = data.Journey.Reviewer == null ? "" : data.Journey.Reviewer.PersonalEmail,
                    ImageName = reviewerLink.HasValue ? data.Journey.Reviewer.FileCheckSum.FileName : null,
                    ImageSize = reviewerLink.HasValue ? reviewer_imageData != null ? reviewer_imageData.Size : 0 : 0,
                    ImageType = reviewerLink.HasValue ? reviewer_imageData != null ? reviewer_imageData.ContentType : null : null,
                },
                LearningTopics = data.Topics != null ? data.Topics.Select(x => new { x.Id, x.Name }) : null,
                IsActive = data.IsActive,
                CreationType = new
                {
                    TypeName = data.CreationType,
                    TypeDescription = data.CreationType.ToDescription()
                },
                StatusDescription = data.Status.ToDescription(),
                IsAssessment = hasAssessment,
                ShareableLink = shareableLink,
                ActiveModuleSequence = data.ActiveModuleSequence,
                IsMandatory = data.IsMandatory,
                NeedPasswordToStart = data.NeedPasswordToStart,
                NeedEnumeratorToStart = data.NeedEnumeratorToStart,
                ShowContentToLearner = data.ShowContentToLearner,
                ShowRecordLearning = data.ShowResultToLearner,
                ModulesResponse = modules
            });
        }
    }
}
