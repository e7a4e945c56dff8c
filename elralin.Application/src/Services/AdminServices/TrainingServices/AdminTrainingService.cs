using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums.User;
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
                return ApiResult.ResponseSuccess(response);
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


    }
}
