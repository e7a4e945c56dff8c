/*
 * Handles the late stages of an incident's life: revising a compliance determination, closing the
 * incident, and reading its audit trail and evidence pack. ReviseDeterminationAsync records a
 * final determination and then closes the incident at once for NotABreach, or tries to close it
 * through CloseIncidentIfAllDateNotificaitonCompleted for Breach. Every lookup is scoped to the
 * organisation id that the parent service resolves for the current user, so incidents of other
 * organisations read as not found. Database changes are saved before the audit entries and
 * notifications are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using IncidentStatusEnum = elralin.Shared.Enums.ComplianceManagement.IncidentStatusEnum;
using BreachAssessmentResultEnum = elralin.Shared.Enums.ComplianceManagement.BreachAssessmentResultEnum;

namespace elralin.Application.Services
{
    public partial class IncidentService : IIncidentService, IAppService
    {
        /// <summary>
        /// Tries to close the incident only when every active, applicable breach notification
        /// setting is Completed. All returns true for an empty list, so an incident with no such
        /// settings also goes on to CloseIncidentAsync. That method then applies its own checks and
        /// may refuse.
        /// </summary>
        public async Task CloseIncidentIfAllDateNotificaitonCompleted(Guid incidentId)
        {
            // Unlike the check in CloseIncidentAsync, this query does not filter by organisation,
            // and it leaves out settings marked not applicable.
            var notifications = await _context.BreachNotificationSettings
                .Where(n => n.IncidentId == incidentId && !n.IsDeleted && !n.IsNotApplicable)
                .ToListAsync();

            if (notifications.All(n => n.Status == BreachNotificationStatusEnum.Completed))
            {
                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == incidentId);
                if (incident != null && incident.Status != IncidentStatusEnum.Closed)
                {
                    // The returned ApiResult is not inspected here. Errors inside
                    // CloseIncidentAsync are caught there and come back as a result rather than an
                    // exception.
                    await CloseIncidentAsync(incidentId,
                        "All breach notifications completed, closing incident.");
                }
            }
        }


        /// <summary>
        /// Records a Compliance Officer's final determination while keeping the initial one. The
        /// steps are: validate the request and the user, check the officer's role, load the
        /// incident in PendingComplianceReview, set the final fields, and move the status according
        /// to the new result. It then saves and writes two audit entries.
        /// </summary>
        public async Task<ApiResult> ReviseDeterminationAsync(ReviseDeterminationRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                    return ApiResult.ResponseUnauthorized("No active user session found.");

                if (request.IsInitialDetermination)
                    return ApiResult.ResponseBadRequest("Initial determination cannot be revised. Set IsInitialDetermination to false for revising determinations.");

                // This runs before the officer, incident and status checks below.
                await SubmitBreachAssessmentAsync(request);

                // The organisation id used to scope the officer's role and the incident lookup.
                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                // Get the Compliance Officer who is revising
                var complianceOfficers = await _context.ComplianceOfficers
                    .Include(co => co.ComplianceRole)
                    .Include(co => co.User)
                    .Where(co => co.ComplianceUserId == user.Id 
                        && (co.User.ParentId == parentId || (co.User.Parent == null && co.User.Id == user.Id))
                        && co.ComplianceRole != null && co.ComplianceRole.UserId == parentId
                        && (co.OfficerType == ComplianceOfficerTypeEnum.Primary || co.OfficerType == ComplianceOfficerTypeEnum.Secondary))
                    .ToListAsync();

                // The officer's role must be this organisation's "Compliance Officer" role.
                var complianceOfficer = complianceOfficers
                    .FirstOrDefault(co => co.ComplianceRole.Name == "Compliance Officer");

                // The officer row must match the user, belong to the same organisation (or be a
                // top-level user acting for itself), have a role owned by that organisation and be
                // Primary or Secondary. The role name is then checked in memory.
                if (complianceOfficer == null)
                    return ApiResult.ResponseForbidden("Only Compliance Officers can revise determinations.");

                // Get the incident
                var incident = await _context.Incidents
                    .Include(i => i.BreachAssessments)
                    .FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);

                if (incident == null)
                    return ApiResult.ResponseNotFound("Incident not found.");

                // Only incidents waiting for compliance review can be revised. Any other status is
                // rejected before anything is changed.
                if (incident.Status != IncidentStatusEnum.PendingComplianceReview)
                    return ApiResult.ResponseBadRequest("Incident must be in Pending Compliance Review status to revise determination.");

                // Check if initial determination exists
                if (incident.InitialDeterminationResult == null)
                    return ApiResult.ResponseBadRequest("Initial determination must exist before revising.");

                // Set Final Determination (preserve Initial Determination)
                incident.FinalDeterminationResult = request.Result;
                // FinalOutcome becomes the narrative. InitialDeterminationResult is not touched,
                // so the audit below can report both values.
                incident.FinalDeterminationNarrative = request.FinalOutcome;
                incident.DeterminationRevisionReason = request.RevisionReason; // Store revision reason
                incident.FinalDeterminationDate = DateTime.UtcNow;
                incident.FinalDeterminerId = user.Id;
                incident.UpdatedAt = DateTime.UtcNow;

                // Handle breach determination - require Discovery Date and Breach Size Classification
                if (request.Result == BreachAssessmentResultEnum.Breach)
                {
                    // These checks run after the final-determination fields were assigned in
                    // memory. The early return skips SaveChangesAsync in this method.
                    if (!request.DiscoveryDate.HasValue)
                    {
                        return ApiResult.ResponseBadRequest("Discovery Date is required when revising determination to Breach.");
                    }
                    
                    if (!request.BreachSizeClassification.HasValue)
                    {
                        return ApiResult.ResponseBadRequest("Breach Size Classification is required when revising determination to Breach.");
                    }
                    
                    incident.DiscoveryDate = request.DiscoveryDate.Value;
                    incident.BreachSizeClassification = request.BreachSizeClassification.Value;
                }
                
                // Captured before the status changes below, so it holds PendingComplianceReview.
                var oldStatus = incident.Status;

                // Determine final status based on revised result
                if (request.Result == BreachAssessmentResultEnum.Breach)
                {
                    // FinalDeterminationResult is already Breach, so CloseIncidentAsync will take
                    // its breach branch and require the discovery date, the size classification
                    // and complete notification settings.
                    incident.Status = IncidentStatusEnum.Breach;
                    await CloseIncidentIfAllDateNotificaitonCompleted(request.IncidentId);
                }
                else if (request.Result == BreachAssessmentResultEnum.NotABreach)
                {
                    // For any result other than Breach or NotABreach, the status stays
                    // PendingComplianceReview and no close is tried.
                    incident.Status = IncidentStatusEnum.NotABreach;
                    await CloseIncidentAsync(request.IncidentId,
                        "Incident closed after not a breach assessment.");
                }

                // Both methods query the same tracked context, so the incident loaded inside
                // CloseIncidentAsync is this same instance. If closing succeeded, its Status is
                // already Closed here.
                await _context.SaveChangesAsync();

                // Log audit
                await _auditLogService.LogComplianceOfficerReviseDeterminationAsync(
                    incident.Id, user.Id, 
                    incident.InitialDeterminationResult.Value,
                    request.Result, 
                    request.RevisionReason, 
                    request.FinalOutcome);

                // Logs the move from PendingComplianceReview to the current status, which may be
                // Breach, NotABreach or Closed after the close attempt.
                await _auditLogService.LogStatusUpdatedAsync(
                    incident.Id, user.Id,
                    oldStatus, incident.Status);

                return ApiResult.ResponseSuccess("Determination revised successfully.");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in IncidentService: {Message}", e.Message);
                // Returns the inner exception's message when there is one, else the outer message.
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Closes an incident after checks that depend on the final determination. Breach needs a
        /// discovery date, a size classification and a setting for every notification type.
        /// NotABreach needs nothing extra. Any other value, including none, may need a compliance
        /// officer review if the organisation's configuration asks for it. The transition service
        /// has the last word on whether the current status may become Closed.
        /// </summary>
        public async Task<ApiResult> CloseIncidentAsync(Guid incidentId, string? closureSummary = null)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                    return ApiResult.ResponseUnauthorized("No active user session found.");

                // Resolves the organisation id through a service built on the same context, rather
                // than through _extractParent.
                var parentId = await new ExtractParentService(_context).GetParentIdAsync(user.Id);

                var incident = await _context.Incidents
                    .Include(i => i.BreachAssessments)
                    .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.UserId == parentId);

                if (incident == null)
                    return ApiResult.ResponseNotFound("Incident not found.");

                // Validate that all mandatory fields are set before closing
                // For breach incidents, validate Discovery Date and Breach Size Classification
                if (incident.FinalDeterminationResult == BreachAssessmentResultEnum.Breach)
                {
                    // These are the fields ReviseDeterminationAsync requires when the result
                    // becomes Breach.
                    if (!incident.DiscoveryDate.HasValue)
                        return ApiResult.ResponseBadRequest("Cannot close incident: Discovery Date must be set for breach incidents.");
                    
                    if (!incident.BreachSizeClassification.HasValue)
                        return ApiResult.ResponseBadRequest("Cannot close incident: Breach Size Classification must be set for breach incidents.");

                    // Validate that all breach notifications are completed before closing
                    // Check all notification types have settings with deadlines or are marked as not applicable
                    var notificationSettings = await _context.BreachNotificationSettings
                        .Where(n => n.IncidentId == incidentId && !n.IsDeleted && n.UserId == parentId)
                        .ToListAsync();

                    // Every value of the notification type enum must have its own setting, so
                    // adding an enum member makes closing breach incidents require a setting for
                    // it too.
                    var notificationTypes = Enum.GetValues<BreachNotificationTypeEnum>();
                    foreach (var notificationType in notificationTypes)
                    {
                        // If several settings share a type, only the first returned is checked.
                        var setting = notificationSettings.FirstOrDefault(n => n.NotificationType == notificationType);
                        if (setting == null)
                            return ApiResult.ResponseBadRequest($"Cannot close incident: Breach notification setting for {notificationType} is missing. Please set up breach notifications first.");

                        // Check if notification has a deadline OR is marked as not applicable with a note
                        if (setting.InternalDeadline == null && (!setting.IsNotApplicable || string.IsNullOrWhiteSpace(setting.NotApplicableNote)))
                            return ApiResult.ResponseBadRequest($"Cannot close incident: Breach notification {notificationType} must have either an Internal Deadline or be marked as Not Applicable with a note.");
                    }
                }
                else if (incident.FinalDeterminationResult != BreachAssessmentResultEnum.NotABreach)
                {
                    // Check if Compliance Officer review is required for non-breach incidents
                    var incidentConfig = await _context.IncidentConfigurations
                        .FirstOrDefaultAsync(c => c.OrganizationId == parentId && !c.IsDeleted);

                    // With no active configuration for the organisation, no review is required.
                    var requireComplianceReview = incidentConfig?.RequireComplianceOfficerReview ?? false;

                    if (requireComplianceReview && !incident.ReviewedByComplianceOfficerId.HasValue)
                        return ApiResult.ResponseBadRequest("Cannot close incident: Compliance Officer review is required before closing. Please have a Compliance Officer review the incident first.");
                }

                var oldStatus = incident.Status;

                try
                {
                    // ValidateTransition reports a disallowed move by throwing. It is caught just
                    // below so the caller gets a 400 with its message and not a 500.
                    _statusTransitionService.ValidateTransition(oldStatus, IncidentStatusEnum.Closed);
                }
                catch (InvalidStatusTransitionException ex)
                {
                    return ApiResult.ResponseBadRequest(ex.Message);
                }

                incident.Status = IncidentStatusEnum.Closed;
                incident.ClosedById = user.Id;
                incident.ClosedAt = DateTime.UtcNow;
                // A null summary is stored as null. ReviseDeterminationAsync passes its own text.
                incident.ClosureSummary = closureSummary;
                incident.UpdatedAt = DateTime.UtcNow;

                // The closure is saved before the audit entries and notifications. If any of those
                // later calls throws, the incident stays closed but the caller gets a server
                // error.
                await _context.SaveChangesAsync();

                // Log audit
                await _auditLogService.LogIncidentClosedAsync(
                    incident.Id, user.Id, closureSummary);

                await _auditLogService.LogStatusUpdatedAsync(
                    incident.Id, user.Id,
                    oldStatus, IncidentStatusEnum.Closed);

                // Tells the reporter about the closure and signals the compliance dashboard to
                // refresh.
                await NotifyReporterStatusChangedAsync(incident, "Closed", $"Your reported incident {incident.IncidentNumber} has been closed.", "IncidentStatusClosed");
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                return ApiResult.ResponseSuccess("Incident closed successfully.");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in IncidentService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Parses the format name case-insensitively. An unknown or null name falls back to PDF. A
        /// numeric string parses as that enum value even if no member has it.
        /// </summary>
        public async Task<(byte[] Content, string FileName, string ContentType)> GenerateEvidencePackAsync(Guid incidentId, string format)
        {
            var evidenceFormat = Enum.TryParse<EvidencePackFormat>(format, true, out var f) ? f : EvidencePackFormat.PDF;
            return await _evidencePackService.GenerateEvidencePackAsync(incidentId, evidenceFormat);
        }

        /// <summary>
        /// Confirms the incident belongs to the caller's organisation before reading its audit log.
        /// An incident outside it gives not found, not an empty list.
        /// </summary>
        public async Task<ApiResult<List<IncidentAuditLogResponse>>> GetIncidentAuditLogsAsync(Guid incidentId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                    return ApiResult.ResponseUnauthorized("No active user session found.");

                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident == null)
                    return ApiResult.ResponseNotFound("Incident not found.");

                var logs = await _auditLogService.GetAuditLogsAsync(incidentId);

                var mapped = logs.Select(log => new IncidentAuditLogResponse
                {
                    Id = log.Id,
                    IncidentId = log.IncidentId,
                    UserId = log.UserId,
                    UserName = log.User != null ? $"{log.User.FirstName} {log.User.LastName}".Trim() : "Unknown",
                    Timestamp = log.Timestamp,
                    Action = log.Action,
                    ActionDisplayName = log.Action.ToString(),
                    Description = log.Description,
                    PayloadJson = log.PayloadJson
                }).ToList();

                return ApiResult.ResponseSuccess(mapped);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in IncidentService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }
        /// <summary>
        /// Builds a number from "INC-", the report date's two-digit year and month, the millisecond
        /// part (0–999, padded to three digits), and a sequence. The sequence is one more than the
        /// count of existing numbers that share that prefix. For example, 7 existing matches and a
        /// millisecond of 45 give "INC-" + yearMonth + "045" + "008".
        /// </summary>
        private string GenerateIncidentNumber(DateTime dateReported)
        {
            var yearMonth = dateReported.ToString("yyMM");
            // The count runs synchronously on the database.
            var count = _context.Incidents
                .Where(i => i.IncidentNumber != null && i.IncidentNumber.StartsWith($"INC-{yearMonth}"))
                .Count() + 1;
            var countStr = count.ToString("D3");
            var timestampInSeconds = dateReported.Millisecond.ToString("D3");
            // The slice keeps at most three digits: a sequence of 1000 gives "1000" and is cut to
            // "100".
            return $"INC-{yearMonth}{timestampInSeconds}{countStr[..Math.Min(3, countStr.Length)]}";
        }
    }
}
