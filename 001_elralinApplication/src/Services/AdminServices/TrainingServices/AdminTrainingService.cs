using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Interfaces.EmailManagementInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Requests.UserRequests.InductionRequests;
using elralin.Application.Requests.UserRequests.AssessmentRequests;
using elralin.Application.Requests.UserRequests.BookReferenceRequests;
using elralin.Application.Requests.UserRequests.DocumentRequests;
using elralin.Application.Requests.UserRequests.EvaluationRequests;
using elralin.Application.Requests.UserRequests.ICAMSRequests;
using elralin.Application.Requests.UserRequests.ImageManagement;
using elralin.Application.Requests.UserRequests.JobMatrixRequests;
using elralin.Application.Requests.UserRequests.PowerpointRequests;
using elralin.Application.Requests.UserRequests.WorkPackageRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses;
using elralin.Application.Interfaces.UserInterfaces.TrainingManagementInterfaces;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.VideoManagement;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.BookReferenceAggregate;
using elralin.Domain.Entities.ImageAggregate;
using elralin.Domain.Entities.IndoctrinationAggregate;
using elralin.Domain.Entities.JobMatrixAggregate;
using elralin.Domain.Entities.PowerpointAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.VideoAggregate;
using elralin.Domain.Repositories;
using elralin.Domain.Repositories.UserRepositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Entities;
using elralin.Infrastructure.Entities.UserEntities;
using elralin.Infrastructure.Helpers;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ActivityLog;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums.User;
using elralin.Shared.Enums.Validation;
using elralin.Shared.Formatters;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using Google.Apis.Services;
using Google.Apis.Storage.v1;
using QRCoder;
using System.Linq;
using System.Web;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    /// <summary>
    /// Service class responsible for managing training.
    ///
    /// This service class defines all the business logic rules and operations
    /// related to managing training in various scenorios.
    /// </summary>
    public partial class AdminTrainingService(
        IDateTimeService dateTimeService,
        IHashService hashService,
        ITokenClaimsService tokenClaimsService,
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IConfiguration configuration,
        IFileStorageService fileStorage,
        IMapper mapper,
        IMediaAttachmentUploadService media,
        IJWTService tokenService,
        ITimezoneHelper timezoneHelper,
        IExtractParentService extractParent,
        ILogger<AdminTrainingService> logger,
        IDashboardRepository dashboardRepository,
        ISystemNotificationService systemNotificationService,
        ITrainingCategoryMetadataFactory metadataFactory
        ) : IAdminTrainingService, IAppService
    {
        private readonly IDateTimeService _dateTimeService = dateTimeService;
        private readonly IHashService _hashService = hashService;
        private readonly ITokenClaimsService _tokenClaimsService = tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser = currentUser;
        private readonly DatabaseContext _context = context;
        private readonly IConfiguration _configuration = configuration;
        private readonly IFileStorageService _fileStorage = fileStorage;
        private readonly IMapper _mapper = mapper;
        private readonly IMediaAttachmentUploadService _media = media;
        private readonly IJWTService _jwtToken = tokenService;
        private readonly ITimezoneHelper _timezoneHelper = timezoneHelper;
        private readonly IExtractParentService _extractParent = extractParent;
        private readonly ILogger<AdminTrainingService> _logger = logger;
        private readonly IDashboardRepository _dashboardRepository = dashboardRepository;
        private readonly ISystemNotificationService _systemNotificationService = systemNotificationService;
        private readonly ITrainingCategoryMetadataFactory _metadataFactory = metadataFactory;

        #region Create Training
        /// <summary>
        /// Create a new training record under the specified category.
        /// Includes training video, textual info, and relevant category metadata.
        /// </summary>
        public async Task<ApiResult> CreateAsync(CreateTrainingRequest request, TrainingCategoryEnum type)
        {
            // Get the training strategy based on the training category
            var strategy = _metadataFactory.GetStrategy<CreateTrainingRequest>(type);

            try
            {
                // Create an execution strategy to handle retries or transient failures
                var executionStrategy = _context.Database.CreateExecutionStrategy();

                // Validate request input before proceeding
                await request.ValidateAsync(strategy);

                // Ensure the request is valid; return 400 Bad Request otherwise
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Get the current authenticated user's info
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the user exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID for creating resources
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Ensure a unique training title within the same user and category type
                var titleExists = await _context.Trainings
                    .AnyAsync(q => q.UserId == parentId && q.Type == type.ToString() && q.Title == request.Title);

                if (titleExists)
                {
                    return ApiResult.ResponseConflict("A training with this title already exists on the server!");
                }

                // Define variables to hold uploaded file URLs
                string? thumbnailUrl = request.Thumbnail is not null ? await _media.UploadThumbnailAsync(request.Thumbnail, ImageType.Thumbnail) : null;
                string mediaUrl = await _media.UploadVideoAsync(request.Media, VideoType.Training);

                // Initialize new training entity
                var training = new Training
                {
                    Title = request.Title,
                    FullTitle = request.FullTitle,
                    Name = request.Name,
                    Media = mediaUrl,
                    Thumbnail = thumbnailUrl,
                    Description = request.Description,
                    Duration = request.Duration,
                    Type = type.ToString(),
                    ContentPackageId = request.ContentPackageId,
                    CompanyId = request.CompanyId,
                    UserId = parentId
                };

                // Apply category-specific metadata through the strategy pattern
                await training.ApplyAsync(request, strategy);

                // Save training record to database
                _context.Trainings.Add(training);
                await _context.SaveChangesAsync();

                // Return success
                return ApiResult.ResponseCreated($"A new {type} training has successfully created!");
            }
            catch (Exception exception)
            {
                // Return internal server error with description
                return ApiResult.ResponseServerError(
                $"Unexpected internal server error from (create {type} training service): {exception.InnerException?.Message ?? exception.Message}");
            }
        }
        #endregion

        #region Upload Existing Training
        /// <summary>
        /// Upload an existing training record under the specified category.
        /// Includes training video, textual info, and relevant category metadata.
        /// </summary>
        public async Task<ApiResult> UploadTrainingAsync(UploadTrainingRequest request, TrainingCategoryEnum type)
        {
            // Get the training strategy based on the training category
            var strategy = _metadataFactory.GetStrategy<UploadTrainingRequest>(type);

            try
            {
                // Create an execution strategy to handle retries or transient failures
                var executionStrategy = _context.Database.CreateExecutionStrategy();

                // Validate request input before proceeding
                await request.ValidateAsync(strategy);

                // Ensure the request is valid; return 400 Bad Request otherwise
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Get the current authenticated user's info
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the user exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID for creating resources
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Ensure a unique training title within the same user and category type
                var titleExists = await _context.Trainings
                    .AnyAsync(q => q.UserId == parentId && q.Type == type.ToString() && q.Title == request.Title);

                if (titleExists)
                {
                    return ApiResult.ResponseConflict("A training with this title already exists on the server!");
                }

                // Define variables to hold uploaded file URLs
                string? thumbnailUrl = request.Thumbnail is not null ? await _media.UploadThumbnailAsync(request.Thumbnail, ImageType.Thumbnail) : null;
                string mediaUrl = await _media.UploadVideoAsync(request.Media, VideoType.Training);

                // Initialize new training entity
                var training = new Training
                {
                    Title = request.Title,
                    FullTitle = request.FullTitle,
                    Name = request.Name,
                    Media = mediaUrl,
                    Thumbnail = thumbnailUrl,
                    Description = request.Description,
                    Duration = request.Duration,
                    Type = type.ToString(),
                    ContentPackageId = request.ContentPackageId,
                    CompanyId = request.CompanyId,
                    UserId = parentId
                };

                // Apply category-specific metadata through the strategy pattern
                await training.ApplyAsync(request, strategy);

                // Save training record to database
                _context.Trainings.Add(training);
                await _context.SaveChangesAsync();

                // Return success
                return ApiResult.ResponseCreated($"An existing {type} training has successfully uploaded!");
            }
            catch (Exception exception)
            {
                // Return internal server error with description
                return ApiResult.ResponseServerError(
                $"Unexpected internal server error from (upload existing {type} training service): {exception.InnerException?.Message ?? exception.Message}");
            }
        }
        #endregion

        #region Assign Training
        /// <summary>
        /// Assign an existing training record to designated trainee under the specified category.
        /// It also sends out an email notification to the designated trainee with detail information.
        /// It also sends out in-app notification to the designated trainee and updates the dashboard summary.
        /// </summary>
        public async Task<ApiResult> AssignTrainingAsync(AssignTrainingRequest request, TrainingCategoryEnum type)
        {
            try
            {
                // Create an execution strategy to handle retries or transient failures
                var executionStrategy = _context.Database.CreateExecutionStrategy();

                // Validate request input before proceeding
                await request.ValidateAsync();

                // Ensure the request is valid; return 400 Bad Request otherwise
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Get the current authenticated users' info
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the users with parent info exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID for grouping purpose
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Get the desired training on the database server
                Training? training = await _context.Trainings
                    .FirstOrDefaultAsync(q => q.Id == request.TrainingId && q.UserId == parentId);

                // If no training found, return not found
                if (training is null)
                {
                    return ApiResult.ResponseNotFound(
                    "No such training found on the server!");
                }

                // Create a set to track added trainees to avoid duplication
                HashSet<Guid> addedTrainings = [];

                // Create an execution strategy to ensure that all operations
                // related to sending email with resiliency policies.
                await executionStrategy.ExecuteAsync(async () =>
                {
                    // Begin eager loading to improve performance when loading
                    // related data with a single SQL query.
                    await _context.Trainings.LoadAsync();
                    await _context.Trainees.LoadAsync();
                    await _context.Tests.LoadAsync();
                    await _context.Supervisors.LoadAsync();

                    // Loop each training trainee and assign the designated
                    // training along with the designated supervisor info.
                    foreach (var traineeId in request.TraineeIds)
                    {
                        if (addedTrainings.Contains(traineeId))
                        {
                            continue;
                        }

                        // If the trainee is the one who requested for the training
                        // then supervisor info will be filled on his behalf.
                        if (traineeId == userInfo.Id)
                        {
                            request.SupervisorId = traineeId;
                        }

                        // Obtain the targeted trainee and extract his details.
                        var trainee = await _context.Trainees
                            .Include(q => q.User)
                            .Include(q => q.Supervisor)!.ThenInclude(q => q!.User)
                            .FirstOrDefaultAsync(q => q.Record!.Id!.Equals(traineeId));

                        // If trainee does not exist throw a runtime error!
                        if (trainee is null)
                        {
                            throw new InvalidOperationException("No trainee with provided id!");
                        }

                        // Check and validate duplicate training against targeted trainee.
                        var duplicateTraining = await _context.Tests
                        .AnyAsync(q => q.TrainingId == training.Id && q.TraineeId == trainee.Record!.Id);

                        // If trainee has already been assigned with trainee, skip!
                        if (duplicateTraining)
                        {
                            continue;
                        }

                        // If no duplicate training found, then assign the training
                        // to the trainee and update the training assigned date.
                        Test testMetaData = new()
                        {
                            IssuedTraining = DateTime.UtcNow,
                            TrainingId = training.Id,
                            SupervisorId = request.SupervisorId,
                            TraineeId = trainee.Record!.Id,
                        };

                        // Add the training data to the test table so that
                        // the trainee can take training and complete assessment.
                        _context.Tests.Add(testMetaData);

                        // Mark the trainee as added in the set to avoid duplication
                        addedTrainings.Add(traineeId);

                        // Extract context information to populate email placeholders.
                        var placeholder = new Dictionary<string, IConvertible?>
                        {
                            ["train:firstname"] = $"{trainee.User.FirstName}",
                            ["train:lastname"] = $"{trainee.User.LastName}",
                            ["train:email"] = trainee.User.Email,
                            ["train:title"] = $"{training.Title}",
                            ["train:name"] = $"{training.Name}",
                            ["train:url"] = $"",
                            ["train:eta"] = "",
                            ["train:duration"] = $"{training.Duration}",
                            ["supervisor:firstname"] = $", {userInfo.FirstName}",
                            ["supervisor:lastname"] = $", {userInfo.LastName}",
                            ["supervisor:email"] = $", {userInfo.Email}",
                            ["time:gmt"] = _timezoneHelper.FormatEmailTime(DateTime.Now),
                            ["access:role"] = trainee.User!.Role,
                        };
                        var baseUrl = $"https://client.example/app/login/intro?referral={HttpUtility.UrlEncode(trainee.User.Email)}";

                        switch (training)
                        {
                            case VideoMain v:
                                placeholder["train:url"] = $"{baseUrl}&href=video&课程:动画={v.Id}";
                                placeholder["train:eta"] = "动画";
                                break;

                            case Induction i:
                                placeholder["train:url"] = $"{baseUrl}&href=induction&课程:财产={i.Id}";
                                placeholder["train:eta"] = "财产";
                                break;

                            case JobMatrix j:
                                placeholder["train:url"] = $"{baseUrl}&href=job-matrix&课程:作业的矩阵={j.Id}";
                                placeholder["train:eta"] = "矩阵";
                                break;

                            case ICAMS ic:
                                placeholder["train:url"] = $"{baseUrl}&href=icams&课程:公认标准检查或发现不符合项={ic.Id}";
                                placeholder["train:eta"] = "认标准";
                                break;

                            case Powerpoint pp:
                                placeholder["train:url"] = $"{baseUrl}&href=powerpoint&课程:投影片={pp.Id}";
                                placeholder["train:eta"] = "投影片";
                                break;

                            case BookReference br:
                                placeholder["train:url"] = $"{baseUrl}&href=book-reference&课程:首都指介绍彼此={br.Id}";
                                placeholder["train:eta"] = "首都指介绍彼此";
                                break;

                            case Image img:
                                placeholder["train:url"] = $"{baseUrl}&href=image&课程:形象={img.Id}";
                                placeholder["train:eta"] = "形象";
                                break;

                            case Document doc:
                                placeholder["train:url"] = $"{baseUrl}&href=document&课程:文档={doc.Id}";
                                placeholder["train:eta"] = "文档";
                                break;

                            case WorkPackage wp:
                                placeholder["train:url"] = $"{baseUrl}&href=work-package&课程:工作包={wp.Id}";
                                placeholder["train:eta"] = "工作包";
                                break;

                            case Evaluation ev:
                                placeholder["train:url"] = $"{baseUrl}&href=evaluation&课程:评价={ev.Id}";
                                placeholder["train:eta"] = "评价";
                                break;
                        }

                        await _context.SaveChangesAsync();

                        // Once all requirements have been processed, send the assignment email
                        // to the target trainee with the appropriate template and placeholders.
                        BackgroundJobHelper.Initialize(async x =>
                        {
                            await x.NotificationHubContext.Clients
                                .Group($"user-{trainee.User.Id}")
                                .SendAsync("ReceiveInAppNotification",
                                $"{trainee.User.FirstName} you have been assigned a new training '{training.Title}'");
                        });

                        // Send system notifications via signalR (e.g: Badge notification).
                        await _systemNotificationService.SendSystemNotificationAsync((Guid)trainee.User.Id!);

                        // Queue a background job to send an email asynchronously
                        BackgroundJobHelper.Initialize(async x =>
                        {
                            await x.EmailService.SendAsync(
                                request.TemplateId,
                                trainee.User.Email!,
                                "CARBON New Training Assignment Notification",
                                placeholder);
                        });
                    }
                });

                // Return success for individual assignment
                if (request.TraineeIds.Count == 1)
                {
                    var singleTrainee = await _context.Trainees
                        .Include(q => q.User)
                        .FirstOrDefaultAsync(q => q.Record!.Id!.Equals(request.TraineeIds.First()));

                    return ApiResult.ResponseCreated(
                        $"Training '{training.Title}' has been successfully assigned to {singleTrainee?.User?.FirstName} {singleTrainee?.User?.LastName}!"
                    );
                }

                // Return success for batch assignment
                return ApiResult.ResponseCreated($"Your training is assigned to {request.TraineeIds.Count} trainees!");
            }
            catch (Exception exception)
            {
                // Return internal server error with description
                return ApiResult.ResponseServerError($"Unexpected internal server error (assign training service): {exception.InnerException?.Message ?? exception.Message}");
            }
        }
        #endregion

        #region Fetch Training Reminder Settings
        /// <summary>
        /// Fetch the reminder setting of existing training
        /// record as designated by the trainer (admin).
        /// </summary>
        public async Task<ApiResult<ViewTrainingReminderResponse>> FetchTrainingReminderSettingsAsync(Guid trainingId, TrainingCategoryEnum type)
        {
            try
            {
                // Obtain the current user information
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the user exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult<ViewTrainingReminderResponse>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID for grouping purposes
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Check and validate the training existence
                var training = await _context.Trainings
                    .FirstOrDefaultAsync(q => q.Id == trainingId && q.UserId == parentId);

                if (training is null)
                {
                    return ApiResult<ViewTrainingReminderResponse>.ResponseNotFound(
                    "No such training found against the provided id.");
                }

                // Obtain the targeted training with reminder along with it's settings
                // and dynamically handle the data flow against supplied parameters.
                var reminder = await _context.Reminders
                    .Where(q => q.TrainingId == trainingId && q.UserId == parentId)
                    .Include(q => q.ReminderSettings)
                    .FirstOrDefaultAsync();

                // If there is no such reminder in the database then do not process any further.
                if (reminder is null)
                {
                    return ApiResult<ViewTrainingReminderResponse>.ResponseNotFound("No such reminder found on the server!");
                }

                // If everything works then fill the UI with existing reminder data setting
                var response = new ViewTrainingReminderResponse
                {
                    TrainingId = trainingId.ToString(),
                    ReminderRecurring = reminder.RecurrencePattern,
                    Method = reminder.NotificationMethod,
                    Description = reminder.Description,
                    ReminderSettings = reminder.ReminderSettings
                        .Select(q => new ViewTrainingReminderSettingResponse
                        {
                            Index = q.Index,
                            ReminderType = q.ReminderTime.ToString()
                        }).ToList()
                };

                // Return success with server response data is successfully fully retrieved!
                return ApiResult<ApiResult>.ResponseSuccess<ViewTrainingReminderResponse>(response);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "FetchTrainingReminderSettingsAsync failed for Training {TrainingId}, Type {Type}: {Message}",
                    trainingId, type, exception.Message);
                // Return internal server error with description
                return ApiResult<ViewTrainingReminderResponse>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }
        #endregion

        #region Get Attestation Result
        /// <summary>
        /// Obtains user specific training assessment result that provides
        /// details into proof of certification.
        /// </summary>
        public async Task<ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>> GetAttestationResultAsync(
            TrainingCategoryEnum type, Guid id, GetAttestationRequest request)
        {
            try
            {
                // Validate request parameters
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseBadRequest(
                        new ErrorList(request.ValidationResult.Errors));
                }

                // Get current user and verify existence
                var userInfo = _currentUser.GetCurrentUser();
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                if (specificUser is null)
                {
                    return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Find the training
                var training = await _context.Trainings
                    .FirstOrDefaultAsync(t => t.Id == id && t.UserId == parentId && t.Type == type.ToString());

                if (training is null)
                {
                    return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseNotFound(
                        $"No {type} training found with the provided ID.");
                }

                // Get total attestation count for this specific training under each trainee
                var totalCount = await _context.UserTrainingAssessmentRecords
                    .Where(r => r.TrainingId == id && r.UserId == parentId)
                    .CountAsync();

                // Return empty result if no attestation found
                if (totalCount == 0)
                {
                    var emptyResult = new PagedResult<UserTrainingAssessmentRecordResponse>
                    {
                        Items = [],
                        TotalCount = 0,
                        PageNumber = request.PageNumber,
                        PageSize = request.PageSize
                    };
                    return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseSuccess(
                        $"No attestation is found.", emptyResult);
                }

                // Get filter conditions for this specific training (no date range for attestation)
                CurrentUser? tempUser = null;
                var filterConditions = AdminAttestationSearchFilterCriteria<TrainingCategoryEnum>
                    .GetAttestationFilterConditions(request, tempUser!, type, false);

                // Build query for attestation records of this specific training
                var query = _context.UserTrainingAssessmentRecords
                    .Include(r => r.User)
                    .ThenInclude(u => u!.IssuingOrganization)
                    .Include(r => r.Assessment)
                    .Where(r => r.TrainingId == id && r.UserId == parentId)
                    .AsNoTracking()
                    .AsQueryable();

                // Apply filters and search conditions
                query = AdminAttestationSearchFilterCriteria<TrainingCategoryEnum>
                    .CreateQuery(filterConditions, query, type);

                // Get total record count
                var totalRecord = await query.CountAsync();

                // Materialize query result and project to response entity
                var result = await query.ApplyPaging(new PagedRequest
                {
                    PageNumber = request.PageNumber,
                    PageSize = request.PageSize,
                    SortBy = request.SortBy,
                    SortDescending = request.SortDescending
                }).Select(record => new UserTrainingAssessmentRecordResponse
                {
                    Id = record.Id,
                    Score = record.Score,
                    AssessmentAttestationAnswers = record.AssessmentAttestationAnswers,
                    AssessmentName = FileFormatter.RemoveOldGuidFormatWithLowerCase(record.Assessment!.MediaUrl!),
                    IssueDate = record.IntervalDate,
                    ExpirationDate = record.IntervalDate.AddMonths(24),
                    OrganizationName = record.User!.IssuingOrganization!.FullName ?? null,
                    Supervisor = record.User!.Supervisor!.User!.FullName ?? null,
                    UserName = record.User!.FullName ?? null,
                }).ToListAsync();

                // Find the first CompletionDate from training assessment results
                var firstResult = result.FirstOrDefault();
                if (firstResult is not null)
                {
                    var firstTrainingResult = await _context.UserTrainingResults
                        .Where(ctr => ctr.TrainingId == id &&
                                     ctr.UserId == result[0].UserId &&
                                     ctr.IssuedDate == result[0].IssueDate)
                        .OrderBy(ctr => ctr.CompletionDate)
                        .FirstOrDefaultAsync();

                    if (firstTrainingResult is not null)
                    {
                        firstResult.CompletionDate = firstTrainingResult.CompletionDate;
                    }
                }

                // Create paginated response
                var pagedResult = new PagedResult<UserTrainingAssessmentRecordResponse>
                {
                    Items = result,
                    TotalCount = totalRecord,
                    PageNumber = request.PageNumber,
                    PageSize = request.PageSize,
                };

                // Return success with filtered response
                return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseSuccess(
                    $"{type} training attestation results with filtered criteria is successfully fetched!",
                    pagedResult);
            }
            catch (Exception exception)
            {
                // Return internal server error with description
                string errorMessage = exception.InnerException?.Message ?? exception.Message;
                return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseServerError(
                    errorMessage);
            }
        }
        #endregion

        #region Download Attestation PDF
        /// <summary>
        /// Downloads a trainee's specific assessment attestation as a PDF.
        /// The assessment is matched via the UserTrainingAssessmentRecords row where
        /// Id == assignedTrainingId (the front-end Attestation row "Id" maps to the
        /// attendance record the trainer clicked Download on). The PDF stored against
        /// the row in cloud storage is returned; if none is found a conflict is returned.
        /// </summary>
        public async Task<ApiResult<AttestationPdfDownloadResponse>> DownloadAttestationPdfAsync(Guid assignedTrainingId)
        {
            try
            {
                // ===================================================
                // Check & Validate Current User Session
                // ===================================================
                // Get the current authenticated user's info
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the user exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult<AttestationPdfDownloadResponse>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID used to scope the assessment.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // ===================================================
                // Validate Target Assessment
                // ===================================================
                // No-tracking query obtain assessment attendance record under if user with parentid is supervisor.
                var assessmentAttendanceRecord = await _context.UserTrainingAssessmentRecords.AsNoTracking()
                    .Include(q => q.TrainingResult).ThenInclude(q => q!.Assessment)
                    .Where(q => q.TraineeId == parentId && q.Id == assignedTrainingId)
                    .FirstOrDefaultAsync(default!);

                if (assessmentAttendanceRecord is null)
                {
                    return ApiResult<AttestationPdfDownloadResponse>.ResponseNotFound(
                        "No such training attestation found on the server!");
                }
                // ===================================================
                // Cache-Hit Path: Reuse the persisted PDF
                // ===================================================
                // If a PDF was previously generated and persisted on the attendance record,
                // download the user specific signed training assessment attestation
                // from the cloud storage bucket
                var fileName = $"{assessmentAttendanceRecord?.Id}.pdf";
                var bytes = await _fileStorage.DownloadAsync($"assessments/graded/{fileName}");

                if (bytes is null)
                {
                    return ApiResult<AttestationPdfDownloadResponse>.ResponseConflict(
                        "The trainer cannot retrieve the user's training assessment attestation");
                }
                return ApiResult<AttestationPdfDownloadResponse>.ResponseSuccess(
                                    "Attestation PDF is successfully served.",
                                    new AttestationPdfDownloadResponse()
                                    {
                                        FileBytes = bytes!,
                                        FileName = $"{assessmentAttendanceRecord!.TrainingResult!.Assessment!.Name}.pdf"
                                    });
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "DownloadAttestationPdfAsync failed for Assessment {AssignedTrainingId}: {Message}",
                    assignedTrainingId, exception.Message);
                return ApiResult<AttestationPdfDownloadResponse>.ResponseServerError(
                    exception.InnerException?.Message ?? exception.Message);
            }
        }
        #endregion

        #region Update Training Reminder Settings
        /// <summary>
        /// Update the reminder setting of existing training
        /// record as designated by the trainer (admin).
        /// </summary>
        public async Task<ApiResult> UpdateTrainingReminderSettingAsync(
            UpdateTrainingReminderRequest request, TrainingCategoryEnum type)
        {
            try
            {
                // Validate request input before processing it further.
                await request.ValidateAsync();

                // If validation fails then it is not a valid request!
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Obtain the current user information
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the user exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID for grouping purposes
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Check and validate the training existence
                var training = await _context.Trainings
                    .FirstOrDefaultAsync(q => q.Id == request.TrainingId && q.UserId == parentId);

                if (training is null)
                {
                    return ApiResult.ResponseNotFound(
                    "No such training found against the provided id.");
                }

                // Obtain the targeted training with reminder along with it's settings
                // and dynamically handle the update flow against supplied parameters
                var currentReminder = await _context.Reminders
                    .Where(q => q.TrainingId == request.TrainingId && q.UserId == parentId)
                    .Include(q => q.ReminderSettings)
                    .FirstOrDefaultAsync();
                
                // If reminder currently does exists fully drop the existing reminder
                // and settings, for dynamicity purpose we are reviving the feature.
                if (currentReminder is not null)
                {
                    if (currentReminder.ReminderSettings?.Any() == true)
                    {
                        _context.ReminderSettings.RemoveRange(currentReminder.ReminderSettings);
                    }

                    _context.Reminders.Remove(currentReminder);

                    await _context.SaveChangesAsync();
                }

                // Add the current reminder description to the database
                Reminder newReminder = new()
                {
                    TrainingId = training.Id,
                    RecurrencePattern = request.ReminderRecurring.ToString(),
                    NotificationMethod = request.ReminderNotificationMethod,
                    UserId = parentId
                };

                // If user provided his description, add it to the table
                if (!string.IsNullOrWhiteSpace(request.Description))
                {
                    newReminder.Description = request.Description;
                }
                else
                {
                    newReminder.Description = null;
                }

                // Add the new reminder row to the database
                _context.Reminders.Add(newReminder);

                // Loop each current reminder settings and add it
                // to relational table that maps to trainings and reminders.
                foreach (var reminderSetting in request.ReminderSettings)
                {
                    ReminderSetting newSetting = new()
                    {
                        ReminderId = newReminder.Id,
                        Index = reminderSetting.Index,
                        ReminderTime = reminderSetting.ReminderType,
                        UserId = parentId
                    };

                    _context.ReminderSettings.Add(newSetting);
                }

                // Save the entire logic and close the active connection.
                await _context.SaveChangesAsync();

                // Return success
                return ApiResult.ResponseSuccess("Training reminder updated successfully!");
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "UpdateTrainingReminderSettingAsync failed: {Message}", exception.Message);
                // Return internal server error with description
                return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }
        #endregion

        #region Link Knowledge Assessment
        /// <summary>
        /// Link and attach the knowledge assessment to existing training.
        /// </summary>
        public async Task<ApiResult> LinkKnowledgeAssessmentAsync(LinkKnowledgeAssessmentRequest request, TrainingCategoryEnum type)
        {
            try
            {
                // Validate request input before processing it further.
                await request.ValidateAsync();

                // If validation fails then it is not a valid request!
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Obtain the current user information
                var userInfo = _currentUser.GetCurrentUser();

                // Verify the user exists in the system
                var specificUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

                // If no user found, return unauthorized
                if (specificUser is null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
                }

                // Resolve the effective parent ID for grouping purposes
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Check and validate the assessment existence
                var assessment = await _context.Assessments
                    .FirstOrDefaultAsync(q => q.Id == request.AssessmentId && q.UserId == parentId);

                if (assessment is null)
                {
                    return ApiResult.ResponseNotFound(
                    "No assessment found on the server!");
                }

                // Check and validate the training existence
                var training = await _context.Trainings
                    .FirstOrDefaultAsync(q => q.Id == request.TrainingId && q.UserId == parentId);

                if (training is null)
                {
                    return ApiResult.ResponseNotFound(
                    "No training found on the server!");
                }

                // Link and attach the assessment to the existing training record
                training.AssessmentId = assessment.Id;

                // Save the change made to the database server
                await _context.SaveChangesAsync();

                // Return success
                return ApiResult.ResponseSuccess("Assessment has successfully linked to the training!");
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "LinkKnowledgeAssessmentAsync failed: {Message}", exception.Message);
                // Return internal server error with description
                return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            }
        }
        #endregion

        #region Get All Traininng
        /// <summary>
        /// Retrieve all training records for admin/trainer (supervisor)
        /// based on the specified training category type.
        /// </summary>
        public async Task<ApiResult<PagedResult<TrainingListResponse>>> GetAllAsync(GetAllTrainingRequest request, TrainingCategoryEnum type)
        {
            // Define dependent service
            ErrorList errorListSerivce = null!;
            CurrentUser tempUser = null!;

            // Obtain matching training filter conditions
            var filterCondition = AdminTrainingSearchFilterCriteria<TrainingCategoryEnum>
                .GetTrainingFilterConditions(request, tempUser, errorListSerivce, type);

            try
            {
                // Obtain current user for security and verification purposes.
                var userInfo = _currentUser.GetCurrentUser();

                //Verify the current user for identification information
                var currentUser = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id.ToString() == userInfo.Id.ToString());

                // If user doesn't exist then do not process any further.
                if (currentUser is null)
                {
                    return ApiResult<PagedResult<TrainingListResponse>>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }
                // Resolve the effective parent ID and page backward method
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var pageBackwardMethod = false;

                // Obtain all training records based on training type within the database
                var entities = _context.Trainings
                .Include(q => q.Tests).ThenInclude(q => q.Trainee).ThenInclude(q => q!.User)
                .Include(q => q.UserTrainingItemAccessRecords)
                .Where(item => item.Type.Equals(type.ToString()))
                .Where(item => item.UserId == parentId)
                .AsNoTracking()
                .AsQueryable();

                // Create a query with filters, search and advance filter criteria
                entities = AdminTrainingSearchFilterCriteria<TrainingCategoryEnum>
                    .CreateQuery(filterCondition, entities, type);

                // Get the total count
                var totalRecord = await entities.CountAsync();

                // Materialize query result and project to response entity
                var result = await entities
                .ApplyPaging(new PagedRequest
                {
                    PageNumber = request.PageNumber,
                    PageSize = request.PageSize,
                    SortBy = request.SortBy,
                    SortDescending = request.SortDescending
                })
                .Select(item => new TrainingListResponse()
                {
                    Id = item.Id,
                    Industry = item.Industry,
                    Title = item.Title,
                    Type = type,
                    Count = item.Tests.Count,
                    Duration = (byte)(item.Duration ?? 0),
                    LectureCategory = item.Type == TrainingCategoryEnum.Video.ToString() ? ((VideoMain)(object)item).Category : null,
                    HasAssessment = item.AssessmentId != null,
                    Media = FileFormatter.RemoveOldGuidFormatWithLowerCase(item.Media!),
                    Thumbnail = FileFormatter.RemoveOldGuidFormatWithLowerCase(item.Thumbnail!),
                    UpdatedAt = item.UpdatedAt,
                    Tests = item.Tests.Select(item => new TraineeTrainingResponse()
                    {
                        Id = item.Id,
                        TotalReferences = item.UserTrainingItemAccessRecords.Count,
                        Name = item.Trainee.User.FirstName,
                        Status = item.Status.ToString(),
                        Readtime = item.Readtime,
                        Analytics = item.Analytics,
                        IssuedTraining = item.IssuedTraining,
                    }).ToList()
                })
                .ToListAsync();

                // Create a paginated response
                var response = new PagedResult<TrainingListResponse>
                {
                    Items = result,
                    TotalCount = totalRecord,
                    PageNumber = request.PageNumber,
                    PageSize = request.PageSize,

                    // Find the latest training record
                    HasBackward = result.Any(c => c.UpdatedAt <
                    (pageBackwardMethod ? result.First().UpdatedAt : result.Last().UpdatedAt))
                };

                // Return success with filtered response
                return ApiResult<PagedResult<TrainingListResponse>>.ResponseSuccess(
                    $"Training {type} service is successfully fetched!",
                    response);
            }
            catch (Exception exception)
            {
                // Return internal server error with description
                return ApiResult<PagedResult<TrainingListResponse>>.ResponseServerError(
                    $"Unexpected internal server error from ({type.ToString().ToLower()} training service): { exception.InnerException?.Message ?? exception.Message}");
            }
        }
        #endregion

    }
}
