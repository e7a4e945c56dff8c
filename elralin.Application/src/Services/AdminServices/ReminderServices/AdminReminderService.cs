/*
 * Lets an admin replace or read the reminder attached to one training, knowledge assessment or
 * learning path, with all data scoped to the parent account of the signed-in user. Both public
 * methods follow the same path: confirm the current user exists, map that user to a parent id,
 * check the target entity belongs to that parent through the private Validate helpers, then find
 * the existing reminder by the entity id that matches the reminder type. Updating deletes any
 * found reminder with its settings, then adds a new reminder plus one setting per requested item.
 * Fetching turns the found reminder into a response object. Any exception is logged and returned
 * as a server error.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.ReminderRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.ReminderServices
{
    public class AdminReminderService : IAdminReminderService, IAppService
    {
        private readonly ICurrentUserProvider _currentUser;
        private readonly DatabaseContext _context;
        /// <summary>
        /// Maps the signed-in user's id to the parent id that owns trainings, assessments, learning
        /// paths and reminders; every query in this class filters by that parent id rather than the
        /// user's own id.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<AdminReminderService> _logger;
        
        public AdminReminderService(ICurrentUserProvider currentUser, DatabaseContext context, IExtractParentService extractParent, ILogger<AdminReminderService> logger)
        {
            _currentUser = currentUser;
            _context = context;
            _extractParent = extractParent;
            _logger = logger;
        }

        /// <summary>
        /// Works as replace, not in-place edit: the old reminder for the entity is deleted and a
        /// new one is built from the request, so any field left out of the request is not kept from
        /// before.
        /// </summary>
        public async Task<ApiResult> UpdateReminderSettingAsync(UpdateReminderRequest request)
        {
            try
            {
                //model valiudation
                await request.ValidateAsync();
                // Validation runs before any database access, and failures come back as a bad
                // request carrying the validator's error list.
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }
                
                // user context
                var userInfo = _currentUser.GetCurrentUser();
                // The user row only confirms that the session's id still exists in the database;
                // none of its fields are used later.
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // entity validation
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Only the id that matches the reminder type is read, with .Value, so the request
                // must carry that id for its type; the other two ids are ignored, and an unknown
                // type gives false and therefore a not-found result.
                var validation = request.ReminderType switch
                {
                    ReminderTypeEnum.Training => await ValidateTrainingExists(request.TrainingId.Value, parentId),
                    ReminderTypeEnum.KnowledgeAssessment => await ValidateAssessmentExists(request.AssessmentId.Value, parentId),
                    ReminderTypeEnum.LearningPath => await ValidateLearningPathExists(request.LearningPathId.Value, parentId),
                    _ => false
                };
                if (!validation)
                {
                    // Picks the word for the not-found message, e.g. an unmatched LearningPath
                    // request returns "No such learning path found against the provided id."
                    var entityName = request.ReminderType switch
                    {
                        ReminderTypeEnum.Training => "training",
                        ReminderTypeEnum.KnowledgeAssessment => "knowledge assessment",
                        ReminderTypeEnum.LearningPath => "learning path",
                        _ => "entity"
                    };
                    return ApiResult.ResponseNotFound($"No such {entityName} found against the provided id.");
                }
                
                Reminder reminder = null;
                switch (request.ReminderType)
                {
                    case ReminderTypeEnum.Training:
                        // ReminderSettings is included so the settings can be deleted together
                        // with the reminder; FirstOrDefaultAsync means at most one matching
                        // reminder is removed per call.
                        reminder = await _context.Reminders.Where(q => q.TrainingId == request.TrainingId && q.UserId == parentId)
                            .Include(q => q.ReminderSettings).FirstOrDefaultAsync();
                        break;
                    case ReminderTypeEnum.KnowledgeAssessment:
                        reminder = await _context.Reminders.Where(q => q.AssessmentId == request.AssessmentId && q.UserId == parentId)
                            .Include(q => q.ReminderSettings).FirstOrDefaultAsync();
                        break;
                    case ReminderTypeEnum.LearningPath:
                        reminder = await _context.Reminders.Where(q => q.LearningPathId == request.LearningPathId && q.UserId == parentId)
                            .Include(q => q.ReminderSettings).FirstOrDefaultAsync();
                        break;
                }

                if (reminder is not null)
                {
                    //cleaning the previous reminder and settings if any:
                    if (reminder.ReminderSettings?.Any() ?? false)
                    {
                        _context.ReminderSettings.RemoveRange(reminder.ReminderSettings);
                    }
                    _context.Reminders.Remove(reminder);
                    // The delete is saved on its own, before the new reminder is added, so removal
                    // and creation go through two separate saves; if the second save throws, the
                    // old reminder has already been removed.
                    await _context.SaveChangesAsync();
                }

                // reminder creation:
                var remind = new Reminder()
                {
                    ReminderType = request.ReminderType,
                    RecurrencePattern = request.ReminderRecurring.ToString(),
                    NotificationMethod = request.ReminderNotificationMethod,
                    Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description,
                    UserId = parentId,
                };
                // Only the id for the reminder's own type is copied, so exactly one of the three
                // entity links is set, matching how the lookup above searches.
                switch (request.ReminderType)
                {
                    case ReminderTypeEnum.Training:
                        remind.TrainingId = request.TrainingId;
                        break;
                    case ReminderTypeEnum.KnowledgeAssessment:
                        remind.AssessmentId = request.AssessmentId;
                        break;
                    case ReminderTypeEnum.LearningPath:
                        remind.LearningPathId = request.LearningPathId;
                        break;
                }
                
                _context.Reminders.Add(remind);

                // reminder settings:
                foreach (var index in request.ReminderSettings)
                {
                    // Each request item becomes one setting that keeps its Index, stores the
                    // item's ReminderType as ReminderTime, and belongs to the parent id; an empty
                    // list leaves the reminder with no settings.
                    var setting = new ReminderSetting()
                    {
                        ReminderId = remind.Id,
                        Index = index.Index,
                        ReminderTime = index.ReminderType,
                        UserId = parentId,
                    };
                    _context.ReminderSettings.Add(setting);
                }
                // One save commits the new reminder and all of its settings together.
                await _context.SaveChangesAsync();

                // The success message names the reminder type, with a generic message for any
                // other value.
                var remindType = request.ReminderType switch
                {
                    ReminderTypeEnum.Training => "Training reminder updated successfully!",
                    ReminderTypeEnum.KnowledgeAssessment => "Knowledge assessment reminder updated successfully!",
                    ReminderTypeEnum.LearningPath => "Learning path reminder updated successfully!",
                    _ => "Reminder updated successfully!"
                };
                
                return ApiResult.ResponseSuccess(remindType);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in AdminReminderService: {Message}", e.Message);
                // The response carries the inner exception's message when there is one, else the
                // outer message; the full exception goes to the log.
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// entityId is read as a training, assessment or learning path id depending on
        /// reminderType, and the same ownership check as in the update applies before the lookup.
        /// </summary>
        public async Task<ApiResult<ViewReminderResponse>> FetchReminderSettingsAsync(ReminderTypeEnum reminderType, Guid entityId)
        {
            try
            {
                // user context
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // entity validation
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var validation = reminderType switch
                {
                    ReminderTypeEnum.Training  => await ValidateTrainingExists(entityId, parentId),
                    ReminderTypeEnum.KnowledgeAssessment  => await ValidateAssessmentExists(entityId, parentId),
                    ReminderTypeEnum.LearningPath  => await ValidateLearningPathExists(entityId, parentId),
                    _ => false
                };
                if (!validation)
                {
                    var entityName = reminderType switch
                    {
                        ReminderTypeEnum.Training => "training",
                        ReminderTypeEnum.KnowledgeAssessment => "knowledge assessment",
                        ReminderTypeEnum.LearningPath => "learning path",
                        _ => "entity"
                    };
                    return ApiResult.ResponseNotFound($"No such {entityName} found against the provided id.");
                }
                
                Reminder reminder = null;
                switch (reminderType)
                {
                    case ReminderTypeEnum.Training:
                        reminder = await _context.Reminders.Where(q => q.TrainingId == entityId && q.UserId == parentId)
                            .Include(q => q.ReminderSettings).FirstOrDefaultAsync();
                        break;
                    case ReminderTypeEnum.KnowledgeAssessment:
                        reminder = await _context.Reminders.Where(q => q.AssessmentId == entityId && q.UserId == parentId)
                            .Include(q => q.ReminderSettings).FirstOrDefaultAsync();
                        break;
                    case ReminderTypeEnum.LearningPath:
                        reminder = await _context.Reminders.Where(q => q.LearningPathId == entityId && q.UserId == parentId)
                            .Include(q => q.ReminderSettings).FirstOrDefaultAsync();
                        break;
                }

                // An entity that exists but has no reminder gets this message, separate from the
                // not-found for a missing or foreign entity above.
                if (reminder is null)
                {
                    return ApiResult.ResponseNotFound("No such reminder found on the server!");
                }

                // Settings are mapped one to one, with ReminderTime turned into its string form; a
                // null settings collection becomes an empty list, so callers never receive null.
                var response = new ViewReminderResponse
                {
                    ReminderType = reminder.ReminderType,
                    ReminderRecurring = reminder.RecurrencePattern,
                    Method = reminder.NotificationMethod,
                    Description = reminder.Description,
                    ReminderSettings = reminder.ReminderSettings?.Select(q => new ViewReminderSettingResponse()
                    {
                        Index = q.Index,
                        ReminderType = q.ReminderTime.ToString(),
                    }).ToList() ?? new List<ViewReminderSettingResponse>()
                };
                
                // Only the id field for the stored reminder type is filled, and the other two stay
                // unset in the response.
                switch (reminder.ReminderType)
                {
                    case ReminderTypeEnum.Training:
                        response.TrainingId = reminder.TrainingId?.ToString();
                        break;
                    case ReminderTypeEnum.KnowledgeAssessment:
                        response.AssessmentId = reminder.AssessmentId?.ToString();
                        break;
                    case ReminderTypeEnum.LearningPath:
                        response.LearningPathId = reminder.LearningPathId?.ToString();
                        break;
                }
                
                return ApiResult.ResponseSuccess(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in AdminReminderService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }
        
        /// <summary>
        /// True when a training with this id exists and is owned by the parent; a training owned by
        /// another parent counts as missing.
        /// </summary>
        private async Task<bool> ValidateTrainingExists(Guid trainingId, Guid parentId) => 
            (await _context.Trainings.Where(q => q.Id == trainingId && q.UserId == parentId).FirstOrDefaultAsync()) is not null;

        /// <summary>
        /// Only assessments of type OnlyAssessment count, so an assessment of any other type with a
        /// matching id and owner is treated as missing and leads to a not-found.
        /// </summary>
        private async Task<bool> ValidateAssessmentExists(Guid assessmentId, Guid parentId) =>
            (await _context.Assessments.Where(q => q.Id == assessmentId && q.UserId == parentId && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                .FirstOrDefaultAsync()) is not null;

        /// <summary>
        /// Same ownership check as the training helper, run against learning paths.
        /// </summary>
        private async Task<bool> ValidateLearningPathExists(Guid learningPathId, Guid parentId) =>
            (await _context.LearningPaths.Where(q => q.Id == learningPathId && q.UserId == parentId).FirstOrDefaultAsync()) is not null;
    }
}
