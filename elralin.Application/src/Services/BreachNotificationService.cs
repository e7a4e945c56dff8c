/*
 * Manages the breach notification records attached to an incident: it sets them up, reads them
 * back, edits one, and switches one between pending and completed. Each public method first takes
 * the signed-in user from the current-user provider and loads that user row. It then maps the user
 * to an owner id through the parent-id service, and matches incidents and notification rows only
 * when they are not soft-deleted and their UserId equals that owner id. Setup writes all four
 * notification types in one save, the read method adds any missing types before building its
 * response, and the status change lets the incident service react after saving. Caught exceptions
 * come back as ApiResult error values rather than being rethrown.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services
{
    /// <summary>
    /// An application service that keeps no state besides its four readonly collaborators, so each
    /// call works only on what it loads and saves through the shared database context.
    /// </summary>
    public class BreachNotificationService : IAppService
    {
        /// <summary>
        /// Serves both the lookups and the tracked writes; changes made to loaded entities reach
        /// the database only through the SaveChangesAsync calls in each method.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// Maps a user id to the owner id that incidents and notifications are stored under. Every
        /// ownership filter uses that id, and new notification rows are stamped with it.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        /// <summary>
        /// Used only after a status change, so the incident can react once its notifications are
        /// done.
        /// </summary>
        private readonly IIncidentService _incidentService;

        /// <summary>
        /// Stores the supplied collaborators as given, without checking them for null.
        /// </summary>
        public BreachNotificationService(
            DatabaseContext context,
            ICurrentUserProvider currentUser,
            IExtractParentService extractParent,

            IIncidentService incidentService)
        {
            _context = context;
            _currentUser = currentUser;
            _extractParent = extractParent;
            _incidentService = incidentService;
        }

        /// <summary>
        /// Sets up breach notifications for an incident
        /// </summary>
        public async Task<ApiResult> SetupBreachNotificationsAsync(SetupBreachNotificationsRequest request)
        {
            // Any exception, including one from the save, becomes a server-error result carrying
            // the inner exception's message when there is one, otherwise the outer message.
            try
            {
                // Validation runs before any database access, so an invalid request never loads or
                // changes the incident.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // The provider supplies only identity details; loading the user row rejects a
                // session whose user no longer exists as unauthorized.
                CurrentUser userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);

                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session found.");
                }

                // Incidents are owned by the parent id rather than the caller's own id, so every
                // user that maps to the same parent works on the same incidents.
                var parentId = await _extractParent.GetParentIdAsync(user!.Id);

                // A missing incident, a soft-deleted one and one owned by a different parent all
                // give the same not-found result.
                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident is null)
                {
                    return ApiResult.ResponseNotFound("Incident not found.");
                }

                // Validate incident has Final Determination = Breach
                if (incident.FinalDeterminationResult != BreachAssessmentResultEnum.Breach)
                {
                    return ApiResult.ResponseBadRequest("Breach notifications can only be set up for incidents with Final Determination = Breach.");
                }

                // Set discovery date and breach size classification
                incident.DiscoveryDate = request.DiscoveryDate;
                // These incident changes are only tracked here. They are saved together with the
                // notification rows in the single save below, and they are not saved at all if a
                // later check in the loop returns early.
                incident.BreachSizeClassification = request.BreachSizeClassification;
                incident.UpdatedAt = DateTime.UtcNow;

                // Get existing notifications
                var existingNotifications = await _context.BreachNotificationSettings
                    .Where(n => n.IncidentId == request.IncidentId && !n.IsDeleted)
                    .ToListAsync();

                // Define the 4 required notification types
                var requiredNotifications = new[]
                {
                    (BreachNotificationTypeEnum.NotifyCoveredEntity, "Without unreasonable delay"),
                    (BreachNotificationTypeEnum.NotifyIndividuals, "≤60 days from discovery"),
                    (BreachNotificationTypeEnum.NotifyHHS, "<500 annually / ≥500 within 60 days"),
                    (BreachNotificationTypeEnum.NotifyMedia, "Required for large breaches")
                };

                // Process each notification
                foreach (var (notificationType, regulatoryContext) in requiredNotifications)
                {
                    // Request items are matched by type, so items for types outside the four are
                    // ignored, and if a type appears twice only the first item counts.
                    var requestItem = request.NotificationSettings.FirstOrDefault(s => s.NotificationType == notificationType);
                    
                    // A missing type aborts the whole call before any save, so changes from
                    // earlier loop iterations are not persisted.
                    if (requestItem is null)
                    {
                        return ApiResult.ResponseBadRequest($"Notification setting for {notificationType} is required.");
                    }

                    // Validate: Either deadline OR not applicable with note
                    bool isNotApplicable = requestItem.IsNotApplicable ?? false;
                    // Worked cases: a deadline passes whatever the flag is; no deadline with the
                    // flag true and note "n/a" passes; no deadline with the flag null (read as
                    // false) fails; no deadline with the flag true but a blank note fails.
                    if (!requestItem.InternalDeadline.HasValue && (!isNotApplicable || string.IsNullOrWhiteSpace(requestItem.NotApplicableNote)))
                    {
                        return ApiResult.ResponseBadRequest($"Notification {notificationType} must have either an Internal Deadline or be marked as Not Applicable with a note.");
                    }

                    // Find existing notification or create new one
                    var existingNotification = existingNotifications.FirstOrDefault(n => n.NotificationType == notificationType);

                    // Only the first existing row of each type is updated. Its RegulatoryContext,
                    // Status, CompletedDate and creation fields keep their stored values.
                    if (existingNotification is not null)
                    {
                        // Update existing notification
                        existingNotification.InternalDeadline = requestItem.InternalDeadline;
                        existingNotification.IsNotApplicable = isNotApplicable;
                        // The not-applicable note is cleared whenever the flag is false, so an old
                        // note does not remain after switching back to a deadline.
                        existingNotification.NotApplicableNote = isNotApplicable ? requestItem.NotApplicableNote : null;
                        existingNotification.Note = requestItem.Note;
                        existingNotification.UpdatedAt = DateTime.UtcNow;
                    }
                    else
                    {
                        // Create new notification
                        var newNotification = new BreachNotificationSetting
                        {
                            IncidentId = request.IncidentId,
                            NotificationType = notificationType,
                            RegulatoryContext = regulatoryContext,
                            InternalDeadline = requestItem.InternalDeadline,
                            IsNotApplicable = isNotApplicable,
                            NotApplicableNote = isNotApplicable ? requestItem.NotApplicableNote : null,
                            Note = requestItem.Note,
                            Status = BreachNotificationStatusEnum.Pending,
                            UserId = parentId,
                            CreatedAt = DateTime.UtcNow
                        };

                        // New rows start Pending, take the fixed regulatory text from the table
                        // above and are owned by the parent id; Add only stages them for the save
                        // below.
                        _context.BreachNotificationSettings.Add(newNotification);
                    }
                }

                // One save commits the incident fields and the updates or inserts for all four
                // notification types together.
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Breach notifications set up successfully.");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Gets breach notifications for an incident
        /// Returns 4 notification types with status, deadline, indicator, and resources
        /// </summary>
        public async Task<ApiResult<BreachNotificationsResponse>> GetBreachNotificationsAsync(Guid incidentId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult<BreachNotificationsResponse>.ResponseUnauthorized("No active user session found.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                // Verify incident exists and user has access
                var incident = await _context.Incidents
                    .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.UserId == parentId);

                if (incident is null)
                {
                    return ApiResult<BreachNotificationsResponse>.ResponseNotFound("Incident not found.");
                }

                // Get notifications
                var notifications = await _context.BreachNotificationSettings
                    .Where(n => n.IncidentId == incidentId && !n.IsDeleted && n.UserId == parentId)
                    .OrderBy(n => n.NotificationType)
                    .ToListAsync();

                // Define all 4 notification types that MUST exist
                var allNotificationTypes = new[]
                {
                    (BreachNotificationTypeEnum.NotifyCoveredEntity, "Without unreasonable delay"),
                    (BreachNotificationTypeEnum.NotifyIndividuals, "≤60 days from discovery"),
                    (BreachNotificationTypeEnum.NotifyHHS, "<500 annually / ≥500 within 60 days"),
                    (BreachNotificationTypeEnum.NotifyMedia, "Required for large breaches")
                };

                // Create missing notifications
                var notificationsToCreate = new List<BreachNotificationSetting>();
                
                // Each of the four types that lacks a non-deleted row owned by the parent id gets
                // a blank Pending row. Existing rows are not changed here, but a read can insert
                // up to four rows.
                foreach (var (notificationType, regulatoryContext) in allNotificationTypes)
                {
                    // The first row found for a type counts as present, so extra rows of the same
                    // type neither trigger creation nor get merged.
                    var existingNotification = notifications.FirstOrDefault(n => n.NotificationType == notificationType);
                    
                    if (existingNotification is null)
                    {
                        // Auto-create missing notification with default values
                        var newNotification = new BreachNotificationSetting
                        {
                            IncidentId = incidentId,
                            NotificationType = notificationType,
                            RegulatoryContext = regulatoryContext,
                            InternalDeadline = null,
                            IsNotApplicable = false,
                            NotApplicableNote = null,
                            Note = null,
                            Status = BreachNotificationStatusEnum.Pending,
                            UserId = parentId,
                            CreatedAt = DateTime.UtcNow
                        };
                        
                        notificationsToCreate.Add(newNotification);
                    }
                }

                // Save newly created notifications
                if (notificationsToCreate.Any())
                {
                    // The save runs only when at least one type was missing, so reading a complete
                    // set performs no write.
                    await _context.BreachNotificationSettings.AddRangeAsync(notificationsToCreate);
                    await _context.SaveChangesAsync();
                    
                    // Add them to the notifications list for response
                    notifications.AddRange(notificationsToCreate);
                }

                // Only the date part of the current UTC time is passed to CalculateIndicator, so
                // deadlines are compared by day: a deadline yesterday at any hour is Overdue, and
                // one today is not.
                var today = DateTime.UtcNow.Date;

                // Sorting again after the append puts new and existing rows in enum order. Display
                // names are the enum member names, and the resources depend on the type and the
                // incident id.
                var response = new BreachNotificationsResponse
                {
                    IncidentId = incidentId,
                    Notifications = notifications.OrderBy(n => n.NotificationType).Select(n => new BreachNotificationResponse
                    {
                        Id = n.Id,
                        IncidentId = n.IncidentId,
                        NotificationType = n.NotificationType,
                        NotificationTypeDisplayName = n.NotificationType.ToString(),
                        RegulatoryContext = n.RegulatoryContext,
                        InternalDeadline = n.InternalDeadline,
                        IsNotApplicable = n.IsNotApplicable,
                        NotApplicableNote = n.NotApplicableNote,
                        Status = n.Status,
                        StatusDisplayName = n.Status.ToString(),
                        CompletedDate = n.CompletedDate,
                        Indicator = CalculateIndicator(n.InternalDeadline, n.IsNotApplicable, today),
                        Note = n.Note,
                        Resources = GetResources(n.NotificationType, incidentId)
                    }).ToList()
                };

                return ApiResult<BreachNotificationsResponse>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                return ApiResult<BreachNotificationsResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Updates a specific breach notification
        /// </summary>
        public async Task<ApiResult> UpdateBreachNotificationAsync(Guid incidentId, Guid notificationId, BreachNotificationSettingRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session found.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                // The notification must belong to the given incident as well as the owner, so a
                // notification id paired with another incident's id is reported as not found.
                var notification = await _context.BreachNotificationSettings
                    .FirstOrDefaultAsync(n => n.Id == notificationId && n.IncidentId == incidentId && !n.IsDeleted && n.UserId == parentId);

                if (notification is null)
                {
                    return ApiResult.ResponseNotFound("Breach notification not found.");
                }

                // Validate: Either deadline OR not applicable with note
                if (request.InternalDeadline.HasValue || request.IsNotApplicable.HasValue)
                {
                    // Unset request fields fall back to the stored values to judge the state after
                    // the update. Example: the stored deadline is set and the request sends flag
                    // true with no deadline, so the effective deadline is still the stored one and
                    // both checks pass.
                    var effectiveDeadline = request.InternalDeadline ?? notification.InternalDeadline;
                    var effectiveIsNotApplicable = request.IsNotApplicable ?? notification.IsNotApplicable;
                    
                    // A note supplied in the request takes precedence over the stored note for
                    // this check.
                    if (!effectiveDeadline.HasValue && effectiveIsNotApplicable && string.IsNullOrWhiteSpace(request.NotApplicableNote ?? notification.NotApplicableNote))
                    {
                        return ApiResult.ResponseBadRequest("When marking as Not Applicable, a note explaining why is required.");
                    }
                    
                    if (!effectiveDeadline.HasValue && !effectiveIsNotApplicable)
                    {
                        return ApiResult.ResponseBadRequest("Notification must have either an Internal Deadline or be marked as Not Applicable with a note.");
                    }
                }

                // Update fields
                if (request.InternalDeadline.HasValue)
                {
                    // The deadline can be set or replaced here but never cleared, because a null
                    // request value means unchanged.
                    notification.InternalDeadline = request.InternalDeadline.Value;
                }

                if (request.IsNotApplicable.HasValue)
                {
                    notification.IsNotApplicable = request.IsNotApplicable.Value;
                    
                    // Turning the flag off clears the stored note.
                    if (!request.IsNotApplicable.Value)
                    {
                        notification.NotApplicableNote = null;
                    }
                }

                // The new note is kept only when the row will be not applicable: the request sets
                // the flag true, or it leaves the flag unset and the stored flag is already true.
                // Example: flag false with a note drops the note, and the clearing above stands.
                if (request.NotApplicableNote is not null && (request.IsNotApplicable.GetValueOrDefault() || (!request.IsNotApplicable.HasValue && notification.IsNotApplicable)))
                {
                    notification.NotApplicableNote = request.NotApplicableNote;
                }

                // A null note means unchanged, while an empty string replaces the stored note.
                if (request.Note is not null)
                {
                    notification.Note = request.Note;
                }

                // Any status value is accepted here. CompletedDate is stamped for Completed,
                // cleared for Pending and left as it was for other values, and the incident
                // service is not called afterwards.
                if (request.Status.HasValue)
                {
                    notification.Status = request.Status.Value;
                    
                    if (request.Status.Value == BreachNotificationStatusEnum.Completed)
                    {
                        notification.CompletedDate = DateTime.UtcNow;
                    }
                    else if (request.Status.Value == BreachNotificationStatusEnum.Pending)
                    {
                        notification.CompletedDate = null;
                    }
                }

                notification.UpdatedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Breach notification updated successfully.");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Changes notification status (Pending/Completed)
        /// </summary>
        public async Task<ApiResult> ChangeNotificationStatusAsync(Guid incidentId, Guid notificationId, ChangeBreachNotificationStatusRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session found.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var notification = await _context.BreachNotificationSettings
                    .FirstOrDefaultAsync(n => n.Id == notificationId && n.IncidentId == incidentId && !n.IsDeleted && n.UserId == parentId);

                if (notification is null)
                {
                    return ApiResult.ResponseNotFound("Breach notification not found.");
                }

                // Only Pending and Completed pass. This check follows the lookup, so an unknown
                // notification is reported as not found before a bad status is reported.
                if (request.Status != BreachNotificationStatusEnum.Pending && request.Status != BreachNotificationStatusEnum.Completed)
                {
                    return ApiResult.ResponseBadRequest("Status must be either Pending or Completed.");
                }

                notification.Status = request.Status;

                // Marking an already completed row as Completed again overwrites CompletedDate
                // with the current time.
                if (request.Status == BreachNotificationStatusEnum.Completed)
                {
                    notification.CompletedDate = DateTime.UtcNow;
                }
                else if (request.Status == BreachNotificationStatusEnum.Pending)
                {
                    notification.CompletedDate = null;
                }

                notification.UpdatedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync();

                // Runs after the save, so the new status is stored before the incident service
                // acts. If this call throws, the status change stays saved but the caller gets a
                // server-error result.
                await _incidentService.CloseIncidentIfAllDateNotificaitonCompleted(notification.IncidentId);

                return ApiResult.ResponseSuccess(request.Status == BreachNotificationStatusEnum.Completed 
                    ? "Breach notification marked as completed." 
                    : "Breach notification marked as pending.");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Calculates the indicator for deadline display
        /// </summary>
        private string CalculateIndicator(DateTime? internalDeadline, bool isNotApplicable, DateTime today)
        {
            // Not-applicable rows and rows without a deadline show "-" regardless of the date.
            if (isNotApplicable || !internalDeadline.HasValue)
            {
                return "-";
            }

            // Simple indicator: Show "Overdue" if deadline has passed
            if (internalDeadline.Value.Date < today)
            {
                // Only a deadline on a day before today is Overdue. A deadline today or later also
                // returns "-", so the result is always one of two strings.
                return "Overdue";
            }

            return "-";
        }

        /// <summary>
        /// Gets available resources for a notification type
        /// </summary>
        private NotificationResources GetResources(BreachNotificationTypeEnum notificationType, Guid incidentId)
        {
            // The three template links are relative paths built from the incident id. The
            // NotifyHHS type gets a fixed external link in OcrLink instead of a template link, and
            // any other enum value yields an empty resources object.
            return notificationType switch
            {
                BreachNotificationTypeEnum.NotifyCoveredEntity => new NotificationResources
                {
                    TemplateLink = $"/api/incidents/{incidentId}/notification-templates/covered-entity"
                },
                BreachNotificationTypeEnum.NotifyIndividuals => new NotificationResources
                {
                    TemplateLink = $"/api/incidents/{incidentId}/notification-templates/individual-notice"
                },
                BreachNotificationTypeEnum.NotifyHHS => new NotificationResources
                {
                    OcrLink = "https://www.hhs.gov/hipaa/for-professionals/breach-notification/index.html"
                },
                BreachNotificationTypeEnum.NotifyMedia => new NotificationResources
                {
                    TemplateLink = $"/api/incidents/{incidentId}/notification-templates/media-notice"
                },
                _ => new NotificationResources()
            };
        }

        /// <summary>
        /// Gets regulatory context text for a notification type
        /// </summary>
        private string GetRegulatoryContext(BreachNotificationTypeEnum notificationType)
        {
            // Gives the same texts as the type tables in the setup and read methods, and an empty
            // string for any other enum value.
            return notificationType switch
            {
                BreachNotificationTypeEnum.NotifyCoveredEntity => "Without unreasonable delay",
                BreachNotificationTypeEnum.NotifyIndividuals => "≤60 days from discovery",
                BreachNotificationTypeEnum.NotifyHHS => "<500 annually / ≥500 within 60 days",
                BreachNotificationTypeEnum.NotifyMedia => "Required for large breaches",
                _ => string.Empty
            };
        }
    }
}
