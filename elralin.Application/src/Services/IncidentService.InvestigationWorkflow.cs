/*
 * Runs the investigation workflow for incidents: starting an investigation, listing and checking
 * compliance officers, recording an officer's review, confirming the final determination,
 * appointing officers, adding notes and files, changing status and listing notifications. Most
 * methods first resolve the session user, then a parent id through the parent extractor, and scope
 * incidents, roles, notes and documents to that parent id, so users under one parent share the
 * same records. Status changes are checked by the transition service before they are saved. In
 * most methods the audit log and reporter notification follow SaveChangesAsync. Each public method
 * except IsAuthenticatedUser turns an exception into a server error carrying the inner exception's
 * message when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.User;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using Microsoft.Extensions.Logging;

namespace elralin.Application.Services
{
    public partial class IncidentService : IIncidentService, IAppService
    {
        /// <summary>
        /// Moves an incident to Investigating. The steps run in order: check the user row, resolve
        /// the parent, load the incident, validate the transition, save, write two audit entries,
        /// then notify the reporter.
        /// </summary>
        public async Task<ApiResult> BeginInvestigationAsync(Guid incidentId)
        {
            try
            {
                #region Current User Info Extraction
                var userInfo = _currentUser.GetCurrentUser();
                #endregion

                #region Validate User
                // Looks up the session user's row; if there is none, the call ends as unauthorized
                // before any incident is read.
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                #endregion

                // The parent id scopes the incident lookup, so an incident owned by a different
                // parent reads as not found rather than forbidden.
                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident == null)
                {
                    return ApiResult.ResponseNotFound("Incident not found.");
                }

                // The old status is kept before it is overwritten because the status audit entry
                // needs both the from and the to value.
                var oldStatus = incident.Status;

                try 
                {
                    // A disallowed move is signalled by an InvalidStatusTransitionException and
                    // becomes a bad request. Any other exception from the check falls through to
                    // the outer catch as a server error.
                    _statusTransitionService.ValidateTransition(oldStatus, IncidentStatusEnum.Investigating);
                }
                catch (InvalidStatusTransitionException ex)
                {
                    return ApiResult.ResponseBadRequest(ex.Message);
                }

                incident.Status = IncidentStatusEnum.Investigating;
                incident.UpdatedAt = DateTime.UtcNow;

                _context.Incidents.Update(incident);
                // The save comes before the audit entries and the notification, so a failed save
                // leaves no audit trail for this change.
                await _context.SaveChangesAsync();

                // Audit Logs
                await _auditLogService.LogInvestigationBegunAsync(incident.Id, user.Id);
                // Two separate entries are written: one for the investigation starting and one for
                // the status change from the captured old status.
                await _auditLogService.LogStatusUpdatedAsync(incident.Id, user.Id, oldStatus, IncidentStatusEnum.Investigating);

                // Notify Reporter
                await NotifyReporterStatusChangedAsync(incident, "Investigating", $"Your reported incident {incident.IncidentNumber} is now under investigation.", "IncidentStatusInvestigating");

                return ApiResult.ResponseSuccess("Investigation begun successfully.");
            }
            #region Standard Error Response
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                // The inner exception's message is preferred when present; otherwise the outer
                // message is returned to the caller.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Lists the active officers tied to compliance roles owned by the parent. A row matches if
        /// its user sits under the parent, is the parent, or has no Parent at all, and in every
        /// case the role's UserId must equal the parent id.
        /// </summary>
        public async Task<ApiResult<List<Application.Responses.ComplianceManagement.ComplianceOfficerResponse>>> GetComplianceOfficersAsync()
        {
            try
            {
                #region Current User Info Extraction
                var userInfo = _currentUser.GetCurrentUser();
                #endregion

                #region Validate User
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                #endregion

                // Uses userInfo.Id, which equals user.Id because the user row was just found by
                // that id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var officers = await _context.ComplianceOfficers
                    .Include(co => co.User)
                    .Include(co => co.ComplianceRole)
                    .Where(co => (co.User.ParentId == parentId || co.User.Parent == null || co.User.Id == parentId) && 
                                 co.ComplianceRole.UserId == parentId && 
                                 co.User.Status == UserStatus.Active)
                    .ToListAsync();

                var response = new List<Application.Responses.ComplianceManagement.ComplianceOfficerResponse>();
                foreach (var co in officers)
                {
                    // Id is the officer's user id (ComplianceUserId), not the id of the officer
                    // row. Missing user or role names fall back to "Unknown".
                    var coResponse = new Application.Responses.ComplianceManagement.ComplianceOfficerResponse
                    {
                        Id = co.ComplianceUserId,
                        Name = co.User != null ? $"{co.User.FirstName} {co.User.LastName}".Trim() : "Unknown",
                        Role = co.ComplianceRole?.Name ?? "Unknown",
                        OfficerType = co.OfficerType
                    };
                    response.Add(coResponse);
                }

                return ApiResult.ResponseSuccess(response);
            }
            #region Standard Error Response
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Returns true only when an active user holds a Primary or Secondary officer row under a
        /// role named "Compliance Officer" that the parent owns. The user must either sit under the
        /// parent or be a top-level user checking themselves. Any exception is logged and yields
        /// false, so a query failure reads as "not an officer".
        /// </summary>
        private async Task<bool> IsCurrentUserComplianceOfficerAsync(Guid userId, Guid parentId)
        {
            try
            {
                return await _context.ComplianceOfficers
                    .Include(co => co.User)
                    .Include(co => co.ComplianceRole)
                    .AnyAsync(co => co.ComplianceUserId == userId && 
                                    (co.User.ParentId == parentId || (co.User.Parent == null && co.User.Id == userId)) && 
                                    co.ComplianceRole.UserId == parentId &&
                                    co.ComplianceRole.Name == "Compliance Officer" &&
                                    co.User.Status == UserStatus.Active &&
                                    (co.OfficerType == ComplianceOfficerTypeEnum.Primary || co.OfficerType == ComplianceOfficerTypeEnum.Secondary));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking if user is compliance officer: {Message}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Records a compliance officer's review comments on an incident. It validates the request,
        /// checks the user and officer rights, loads the scoped incident, stamps the review fields,
        /// saves and writes an audit entry. It does not change the incident status.
        /// </summary>
        public async Task<ApiResult> ReviewIncidentByComplianceOfficerAsync(ReviewIncidentByComplianceOfficerRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session found.");
                }

                // Verify Compliance Officer
                var parentService = new ExtractParentService(_context);
                // The parent id comes from a new ExtractParentService built on the same _context
                // rather than from the injected extractor.
                var parentId = await parentService.GetParentIdAsync(user.Id);
                // The officer check has two parts. The database filter requires the caller's own
                // officer row, membership under the parent or being a top-level user, a role owned
                // by the parent, and a Primary or Secondary type. The role name "Compliance
                // Officer" is then matched in memory after ToListAsync.
                var isCO = (await _context.ComplianceOfficers
                    .Include(co => co.ComplianceRole)
                    .Include(co => co.User)
                    .Where(co => co.ComplianceUserId == user.Id &&
                                (co.User.ParentId == parentId || (co.User.Parent == null && co.User.Id == user.Id)) &&
                                co.ComplianceRole != null && co.ComplianceRole.UserId == parentId &&
                                (co.OfficerType == ComplianceOfficerTypeEnum.Primary || co.OfficerType == ComplianceOfficerTypeEnum.Secondary))
                    .ToListAsync())
                    .Any(co => co.ComplianceRole.Name == "Compliance Officer");

                if (!isCO)
                {
                    // The user is known but lacks the officer role, so the call returns forbidden
                    // rather than unauthorized.
                    return ApiResult.ResponseForbidden("Only Compliance Officers can review incidents.");
                }

                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident == null)
                {
                    return ApiResult.ResponseNotFound("Incident not found.");
                }

                // Update review traceability fields
                incident.ReviewedByComplianceOfficerId = user.Id;
                incident.ReviewedByComplianceOfficerAt = DateTime.UtcNow;
                // These fields hold a single review. A later review replaces the reviewer, the
                // time and the comments.
                incident.ComplianceOfficerReviewComments = request.ReviewComments;
                incident.UpdatedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync();

                // Audit Log
                await _auditLogService.LogComplianceOfficerReviewAsync(incident.Id, user.Id, request.ReviewComments);

                return ApiResult.ResponseSuccess("Incident reviewed by Compliance Officer successfully.");
            }
            #region Standard Error Response
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Finalises the determination by copying the initial result. The incident must be in
        /// PendingComplianceReview and must already have an initial result. A Breach result also
        /// needs a discovery date and a size classification.
        /// </summary>
        public async Task<ApiResult> ConfirmDeterminationAsync(ConfirmDeterminationRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session found.");
                }

                var parentId = await _extractParent.GetParentIdAsync(user.Id);
                // Applies the same officer rule as the review method, with the role name matched
                // in memory after the query.
                var isCO = (await _context.ComplianceOfficers
                    .Include(co => co.ComplianceRole)
                    .Include(co => co.User)
                    .Where(co => co.ComplianceUserId == user.Id &&
                                (co.User.ParentId == parentId || (co.User.Parent == null && co.User.Id == user.Id)) &&
                                co.ComplianceRole != null && co.ComplianceRole.UserId == parentId &&
                                (co.OfficerType == ComplianceOfficerTypeEnum.Primary || co.OfficerType == ComplianceOfficerTypeEnum.Secondary))
                    .ToListAsync())
                    .Any(co => co.ComplianceRole.Name == "Compliance Officer");

                if (!isCO)
                {
                    return ApiResult.ResponseForbidden("Only Compliance Officers can confirm determinations.");
                }

                var incident = await _context.Incidents
                    .Include(i => i.BreachAssessments)
                    .FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);

                if (incident == null)
                {
                    return ApiResult.ResponseNotFound("Incident not found.");
                }

                // Validate Status = Pending Compliance Review
                if (incident.Status != IncidentStatusEnum.PendingComplianceReview)
                {
                    // This guard also means the old status captured further down is always
                    // PendingComplianceReview.
                    return ApiResult.ResponseBadRequest("Incident must be in Pending Compliance Review status to confirm determination.");
                }

                // Validate Initial Determination exists
                if (incident.InitialDeterminationResult == null)
                {
                    return ApiResult.ResponseBadRequest("Initial determination must exist before confirming.");
                }

                // Set final determination = initial
                incident.FinalDeterminationResult = incident.InitialDeterminationResult.Value;
                // The final result is never taken from the request. It always equals the stored
                // initial result; only the narrative comes from FinalOutcome.
                incident.FinalDeterminationNarrative = request.FinalOutcome;
                incident.FinalDeterminationDate = DateTime.UtcNow;
                incident.FinalDeterminerId = user.Id;
                incident.UpdatedAt = DateTime.UtcNow;

                // If FinalDeterminationResult == Breach
                if (incident.FinalDeterminationResult == BreachAssessmentResultEnum.Breach)
                {
                    // Both breach checks return before SaveChangesAsync, so this method saves none
                    // of the final-determination fields already set above.
                    if (request.DiscoveryDate == null)
                    {
                        return ApiResult.ResponseBadRequest("Discovery Date is required when confirming a Breach determination.");
                    }
                    if (request.BreachSizeClassification == null)
                    {
                        return ApiResult.ResponseBadRequest("Breach Size Classification is required when confirming a Breach determination.");
                    }

                    incident.DiscoveryDate = request.DiscoveryDate.Value;
                    incident.BreachSizeClassification = request.BreachSizeClassification.Value;
                }

                // Example: initial Breach with both dates supplied gives status Breach and the
                // notification-completion close check. Initial NotABreach gives status NotABreach
                // and a close call. Any other result leaves the status as it was.
                var oldStatus = incident.Status;

                // Update status workflow accordingly
                if (incident.FinalDeterminationResult == BreachAssessmentResultEnum.Breach)
                {
                    incident.Status = IncidentStatusEnum.Breach;
                    // This helper and CloseIncidentAsync below are called with the incident id
                    // before this method's own SaveChangesAsync.
                    await CloseIncidentIfAllDateNotificaitonCompleted(request.IncidentId);
                }
                else if (incident.FinalDeterminationResult == BreachAssessmentResultEnum.NotABreach)
                {
                    incident.Status = IncidentStatusEnum.NotABreach;
                    await CloseIncidentAsync(request.IncidentId, "Incident closed after not a breach assessment.");
                }

                // The final-determination fields and the new status are saved here, after the
                // close helpers have run.
                await _context.SaveChangesAsync();

                // Audit Log
                await _auditLogService.LogComplianceOfficerConfirmDeterminationAsync(
                    incident.Id,
                    user.Id,
                    incident.InitialDeterminationResult.Value,
                    request.FinalOutcome
                );

                // Status changed audit log
                await _auditLogService.LogStatusUpdatedAsync(incident.Id, user.Id, oldStatus, incident.Status);

                // Notify Reporter
                if (incident.Status == IncidentStatusEnum.Breach)
                {
                    // The reporter is notified only when the status is now Breach or NotABreach.
                    // For any other result the audit entries are written but no notification is
                    // sent.
                    await NotifyReporterStatusChangedAsync(incident, "Breach (Final Determination)", $"Your reported incident {incident.IncidentNumber} has a final determination of Breach.", "IncidentStatusBreachFinal");
                }
                else if (incident.Status == IncidentStatusEnum.NotABreach)
                {
                    await NotifyReporterStatusChangedAsync(incident, "Not a Breach (Final Determination)", $"Your reported incident {incident.IncidentNumber} has a final determination of Not a Breach.", "IncidentStatusNotABreachFinal");
                }

                return ApiResult.ResponseSuccess("Determination confirmed successfully.");
            }
            #region Standard Error Response
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Appoints each listed user of the caller's organisation to the given compliance role of
        /// the organisation; users already holding that role are skipped.
        /// </summary>
        public async Task<ApiResult> AddComplianceOfficer(CreateComplianceOfficerRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = _currentUser.GetCurrentUser();
                // The role, and every user appointed to it, must belong to this parent id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Soft-deleted roles are treated as missing.
                var role = await _context.ComplianceRoles.FirstOrDefaultAsync(r => r.Id == request.RoleId && r.UserId == parentId && !r.IsDeleted);
                if (role is null)
                    return ApiResult.ResponseNotFound("Compliance role not found.");

                // Distinct means an id listed twice produces at most one new officer row.
                foreach (var userId in request.UserIdList.Distinct())
                {
                    // A user counts only if it is the parent itself or has the parent as ParentId.
                    // One foreign id ends the whole call as not found, and since the save is never
                    // reached, no rows from this request are stored.
                    var belongs = await _context.Users.AnyAsync(u => u.Id == userId && (u.Id == parentId || u.ParentId == parentId));
                    if (!belongs)
                        return ApiResult.ResponseNotFound("User not found.");

                    // An existing, non-deleted appointment of this user to this role is skipped,
                    // so repeating the request adds nothing new.
                    if (await _context.ComplianceOfficers.AnyAsync(co => co.ComplianceUserId == userId && co.ComplianceRoleId == role.Id && !co.IsDeleted))
                        continue;

                    // New appointments are always created as Primary officers.
                    _context.ComplianceOfficers.Add(new ComplianceOfficer
                    {
                        ComplianceUserId = userId,
                        ComplianceRoleId = role.Id,
                        OfficerType = ComplianceOfficerTypeEnum.Primary,
                        CreatedAt = DateTime.UtcNow
                    });
                }

                // One save stores all new rows together after every id has passed the membership
                // check.
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess("Compliance officer added successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Only checks that a user row exists for the session id. It has no try block, so a
        /// database exception reaches the caller instead of becoming a server error.
        /// </summary>
        public async Task<ApiResult> IsAuthenticatedUser()
        {
            var userInfo = _currentUser.GetCurrentUser();
            return await _context.Users.AnyAsync(u => u.Id == userInfo.Id)
                ? ApiResult.ResponseSuccess("Authenticated.")
                : ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
        }

        /// <summary>
        /// Adds a note to an incident owned by the parent.
        /// </summary>
        public async Task<ApiResult> AddInvestigationNoteAsync(AddInvestigationNoteRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident is null)
                    return ApiResult.ResponseNotFound("Incident not found.");

                // The note is stored with UserId set to the parent id and CreatedById set to the
                // caller. GetInvestigationAsync filters notes on the parent id, so all users under
                // the parent see the note, attributed to its author.
                var note = new InvestigationNote
                {
                    IncidentId = incident.Id,
                    Note = request.Note,
                    CreatedById = userInfo.Id,
                    UserId = parentId,
                    CreatedAt = DateTime.UtcNow
                };
                _context.InvestigationNotes.Add(note);
                await _context.SaveChangesAsync();

                // The audit entry is written after the save and records the new note's id.
                await _auditLogService.LogNoteAddedAsync(incident.Id, userInfo.Id, note.Id);
                return ApiResult.ResponseSuccess("Investigation note added successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Stores each file as an incident document, so it is listed with the incident's supportive
        /// documents.
        /// </summary>
        public async Task<ApiResult> UploadInvestigationFilesAsync(UploadInvestigationFilesRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident is null)
                    return ApiResult.ResponseNotFound("Incident not found.");

                // Zero-length files are skipped. If every file is empty, nothing is stored and the
                // call still reports success.
                foreach (var file in request.Files.Where(f => f.Length > 0))
                {
                    // The returned unique name identifies the stored object, while the original
                    // name is what is saved for display.
                    var (uniqueFileName, originalFileName) = await UploadIncidentDocument(file);
                    _context.ComplianceDocuments.Add(new ComplianceDocument
                    {
                        CreatedById = userInfo.Id,
                        FileName = originalFileName,
                        UniqueFileName = uniqueFileName,
                        IncidentId = incident.Id,
                        EntityType = EntityTypeEnum.Incident,
                        UserId = parentId,
                        CreatedAt = DateTime.UtcNow
                    });
                    // These audit entries are written inside the loop, before SaveChangesAsync,
                    // one per uploaded file.
                    await _auditLogService.LogFileUploadedAsync(incident.Id, userInfo.Id, originalFileName);
                }

                // All document rows are stored with a single save after every file has been
                // uploaded.
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess("Investigation files uploaded successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Moves the incident to the requested status when the workflow allows it.
        /// </summary>
        public async Task<ApiResult> UpdateIncidentStatusAsync(UpdateIncidentStatusRequest request)
        {
            // Unlike BeginInvestigationAsync, this path writes only the status audit entry and
            // sends no reporter notification.
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident is null)
                    return ApiResult.ResponseNotFound("Incident not found.");

                var oldStatus = incident.Status;
                try
                {
                    // The requested status is checked against the current one. A rejected
                    // transition comes back as a bad request carrying the exception's message.
                    _statusTransitionService.ValidateTransition(oldStatus, request.Status);
                }
                catch (InvalidStatusTransitionException ex)
                {
                    return ApiResult.ResponseBadRequest(ex.Message);
                }

                incident.Status = request.Status;
                incident.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();

                await _auditLogService.LogStatusUpdatedAsync(incident.Id, userInfo.Id, oldStatus, request.Status);
                return ApiResult.ResponseSuccess("Incident status updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// The current user's incident notifications, newest first.
        /// </summary>
        public async Task<ApiResult<List<IncidentNotificationResponse>>> GetIncidentNotificationsAsync()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // Notifications are filtered by the caller's own id, not the parent id, and only
                // rows from the incident management module that are not soft-deleted are kept.
                var notifications = await _context.SystemNotifications
                    .Include(n => n.Deliveries)
                    .Where(n => n.UserId == userInfo.Id && n.Module == NotificationModuleEnum.IncidentManagement && !n.IsDeleted)
                    .OrderByDescending(n => n.CreatedAt)
                    .ToListAsync();

                // A notification counts as read if any of its deliveries has a ReadAt value. A
                // null LabelsJson gives an empty list. Malformed label JSON throws during the
                // projection and ends in the server-error branch.
                return ApiResult.ResponseSuccess(notifications.Select(n => new IncidentNotificationResponse
                {
                    Id = n.Id,
                    Title = n.Title,
                    Description = n.Description,
                    Priority = n.Priority,
                    IsRead = n.Deliveries.Any(d => d.ReadAt != null),
                    CreatedAt = n.CreatedAt,
                    IncidentNumber = n.AssociatedItemTitle ?? string.Empty,
                    IncidentId = n.AssociatedItemId,
                    Labels = n.LabelsJson == null ? [] : System.Text.Json.JsonSerializer.Deserialize<List<string>>(n.LabelsJson)!
                }).ToList());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
