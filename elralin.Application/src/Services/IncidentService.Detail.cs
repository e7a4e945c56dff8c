/*
 * Assembles the full detail view of one incident for the signed-in user and returns it wrapped in
 * an ApiResult. Work runs in a fixed order: resolve the user and their parent account id, load the
 * incident and check it belongs to that parent, then add the secondary investigator,
 * breach-notification summary, incident documents and investigation notes with their attachments.
 * All timestamps are converted to the timezone read from the token and formatted with the token's
 * date and time formats. File links come from the file storage service, valid for 30 minutes, and
 * a file whose link can't be produced is left out instead of failing the request. Any other
 * exception is logged and returned as a server error.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using elralin.Infrastructure.Services;
using System.Linq.Expressions;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Services;

public partial class IncidentService : IIncidentService, IAppService
{
    /// <summary>
    /// Returns NotFound both when the incident is missing or soft-deleted and when it belongs to
    /// another parent account, so a caller can't tell those cases apart.
    /// </summary>
    public async Task<ApiResult<IncidentDetailResponse>> GetIncidentDetailAsync(Guid incidentId)
    {
        try
        {
            // The user id from the current-user context must also exist in the Users table; a
            // token whose user row is gone gets Unauthorized before any incident data is read.
            var userInfo = _currentUser.GetCurrentUser();
            var currentUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (currentUser == null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent id scopes the incident, the breach notification settings and the incident
            // documents below; notes and their attachments are reached only through the already
            // checked incident id.
            var parentId = await _extractParent
                .GetParentIdAsync(userInfo.Id);

            
            // Read-only load with the creator, reporter and investigator users joined, so their
            // names can be built without further queries.
            var incident = await _context.Incidents
                .AsNoTracking()
                .Include(i => i.CreatedBy)
                .Include(i => i.ReportedBy)
                .Include(i => i.InvestigatorUser)
                .Include(i => i.ComplianceDocuments)
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);

            if (incident == null)
                return ApiResult.ResponseNotFound("Incident not found.");

            // Runs before the ownership check, so the officer lookup is done even for incidents
            // that then return NotFound.
            var isCurrentUserComplianceOfficerResult = await IsCurrentUserComplianceOfficerAsync(currentUser.Id, parentId);
            var isCurrentUserComplianceOfficer = isCurrentUserComplianceOfficerResult;

            // The owner check gives the same message as a missing incident.
            if (incident.UserId != parentId)
                return ApiResult.ResponseNotFound("Incident not found.");

            User? commissionerUser = null;

            // Takes the earliest notification by GeneratedAt that matches this incident, Module
            // value 3 and a LabelsJson containing "CC"; its user becomes the secondary
            // investigator. With no match the SecondaryInvestigator fields stay null.
            var notification = await _context.SystemNotifications
                .Include(n => n.User)
                .Where(n => n.AssociatedItemId == incidentId
                    && (int)n.Module == 3
                    && n.LabelsJson != null
                    && n.LabelsJson.Contains("CC"))
                .OrderBy(n => n.GeneratedAt)
                .FirstOrDefaultAsync();

            // Get commissioner from notification
            if (notification != null && notification.User != null)
            {
                commissionerUser = notification.User;
            }

            // Process IncidentDetail field - strip the description prefix
            string incidentDetailText = incident.IncidentDetail ?? string.Empty;

            // Check if it's plain text format
            if (incidentDetailText.StartsWith("Description:", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix match ignores case and only one leading prefix is removed, e.g.
                // "description:  Slipped on stairs" becomes "Slipped on stairs".
                incidentDetailText = incidentDetailText.Substring("Description:".Length).Trim();
            }

            //Convert UTC to user timezone
            var timezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();
            // The combined pattern is the two token formats joined by a space, e.g. "dd/MM/yyyy"
            // and "HH:mm" give "dd/MM/yyyy HH:mm".
            var dateTimeString = $"{dateFormat} {timeFormat}";

            // Convert timestamps to user's timezone
            DateTime incidentLocalTime = _timezoneHelper.ConvertToLocalTime(incident.DateAndTimeOfIncident, timezone);
            // Both conversions use the same timezone value, and the UpdatedAt fields below are
            // converted the same way only when UpdatedAt has a value, otherwise they are null.
            DateTime createdLocalTime = _timezoneHelper.ConvertToLocalTime(incident.CreatedAt, timezone);

            // IncidentNumber falls back to "INC-" plus the UTC CreatedAt formatted as two-digit
            // year, two-digit month and three-digit milliseconds. TimeOfIncident always uses the
            // fixed 12-hour "hh:mm tt" pattern, not the user's time format. Reporter and
            // investigator names fall back to "Unknown", the secondary investigator to null, and
            // StatusDisplayName is the enum member name.
            var response = new IncidentDetailResponse
            {
                Id = incident.Id,
                IncidentNumber = incident.IncidentNumber ?? $"INC-{incident.CreatedAt:yyMMfff}",
                IncidentType = incident.IncidentType,
                IncidentTypeDisplayName = incident.IncidentType.GetDisplayName(),
                Category = incident.Category,
                CategoryDisplayName = incident.Category.GetDisplayName(),
                ReportedBy = incident.ReportedBy != null ? $"{incident.ReportedBy.FirstName} {incident.ReportedBy.LastName}".Trim() : "Unknown",
                ReportedByUserId = incident.ReportedByUserId,

                DateAndTimeOfIncident = incidentLocalTime.ToString(dateTimeString),
                DateAndTimeOfIncidentDate = incidentLocalTime.ToString(dateFormat),
                DateAndTimeOfIncidentTime = incidentLocalTime.ToString(timeFormat),
                DateOfIncident = incidentLocalTime.Date.ToString(dateFormat),
                TimeOfIncident = incidentLocalTime.ToString("hh:mm tt"),
                InvestigatorUser = incident.InvestigatorUser != null
                    ? $"{incident.InvestigatorUser.FirstName} {incident.InvestigatorUser.LastName}".Trim()
                    : "Unknown",
                InvestigatorUserId = incident.InvestigatorUserId,
                SecondaryInvestigatorUserId = commissionerUser?.Id,
                SecondaryInvestigatorUser = commissionerUser != null ? $"{commissionerUser.FirstName} {commissionerUser.LastName}".Trim() : null,
                Title = incident.Title,
                IncidentDetail = incidentDetailText,
                Status = incident.Status,
                StatusDisplayName = incident.Status.ToString(),
                CreatedAt = createdLocalTime.ToString(dateTimeString),
                CreatedAtDate = createdLocalTime.ToString(dateFormat),
                CreatedAtTime = createdLocalTime.ToString(timeFormat),
                UpdatedAt = incident.UpdatedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(incident.UpdatedAt.Value, timezone).ToString(dateTimeString)
                    : null,
                UpdatedAtDate = incident.UpdatedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(incident.UpdatedAt.Value, timezone).ToString(dateFormat)
                    : null,
                UpdatedAtTime = incident.UpdatedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(incident.UpdatedAt.Value, timezone).ToString(timeFormat)
                    : null,
                CreatedById = incident.CreatedById,
                WhenDiscovered = incident.WhenDiscovered,
                WhenInformedSuperior = incident.WhenInformedSuperior,
                ImmediateActionsTaken = incident.ImmediateActionsTaken,

                PreventionSuggestions = incident.PreventionSuggestions,
                IsCurrentUserComplianceOfficer = isCurrentUserComplianceOfficer
            };

            // Get Breach Notification Setting status
            var breachNotificationSetting = await _context.BreachNotificationSettings
                .AsNoTracking()
                .Where(s => s.IncidentId == incidentId && !s.IsDeleted && s.UserId == parentId)
                .Select(s => new { s.IsNotApplicable, s.Status })
                .ToListAsync();

            // Summary rule: "-" when there are no settings or all are not applicable, "Pending" if
            // any applicable one is pending, else "Completed". E.g. a not-applicable pending
            // record plus two applicable completed ones gives "Completed".
            if (breachNotificationSetting.Count == 0)
            {
                response.Notification = "-";
            }
            else
            {
                // Filter out not applicable records
                var applicableRecords = breachNotificationSetting
                    .Where(r => !r.IsNotApplicable)
                    .ToList();

                if (applicableRecords.Count == 0)
                {
                    response.Notification = "-";
                }
                else
                {
                    // Check if there's any pending
                    var hasPending = applicableRecords.Any(r => r.Status == BreachNotificationStatusEnum.Pending);
                    response.Notification = hasPending ? "Pending" : "Completed";
                }
            }

            // Get compliance documents for incident (attachments only)
            var complianceDocuments = await _context.ComplianceDocuments
                .Where(d => d.IncidentId == incident.Id
                    && (int)d.EntityType == 1
                    && d.UserId == parentId
                    && !d.IsDeleted)
                .ToListAsync();

            // Each document is handled on its own; a non-200 status or an exception drops only
            // that document from SupportiveDocumentUrls.
            foreach (var doc in complianceDocuments)
            {
                try
                {
                    // The result is dynamic, so Status and Location are bound at run time; a
                    // result lacking them throws a binder exception, which the catch below
                    // swallows.
                    dynamic uri = await _fileStorage.GetFileUrlAsync(doc.UniqueFileName, timeOutInMinutes: 30);

                    // Check if the response was successful
                    if (uri.Status == 200)
                    {
                        // Extract original filename from UniqueFileName by removing GUID prefix
                        string displayFileName = doc.FileName ?? Path.GetFileName(doc.UniqueFileName ?? string.Empty);

                        // If filename has GUID prefix pattern, remove it; a stored FileName is the
                        // original name and is shown as it is.
                        if (doc.FileName == null && !string.IsNullOrEmpty(displayFileName) && displayFileName.Contains("_"))
                        {
                            // Everything before the first underscore is dropped and later
                            // underscores are kept, e.g. "abc_my_report.pdf" becomes
                            // "my_report.pdf".
                            var parts = displayFileName.Split('_');
                            if (parts.Length > 1)
                            {
                                displayFileName = string.Join("_", parts.Skip(1));
                            }
                        }

                        // ExtensionType is the display name's extension without the dot, e.g.
                        // "my_report.pdf" gives "pdf"; a name with no extension gives an empty
                        // string.
                        response.SupportiveDocumentUrls.Add(new DocumentFileResponse
                        {
                            Url = uri.Location,
                            FileName = displayFileName,
                            ExtensionType = Path.GetExtension(displayFileName)?.TrimStart('.') ?? string.Empty
                        });
                    }
                }
                catch
                {
                    // Skip documents that fail to generate presigned URL
                }
            }


            // Get investigation notes for incident
            var notes = await _context.InvestigationNotes
                .Include(n => n.CreatedBy)
                .Where(n => n.IncidentId == incidentId && !n.IsDeleted)
                .OrderByDescending(n => n.CreatedAt)
                .ToListAsync();

            // Notes arrive newest first and each one costs a separate attachment query, so query
            // count grows with the number of notes.
            var investigationNotes = new List<InvestigationNoteResponse>();

            foreach (var note in notes)
            {
                // Get attachments for this note
                var attachments = await _context.MediaAttachments
                    .Where(a => a.MediaAttachmentableId == note.Id
                        && a.MediaAttachmentableType == nameof(InvestigationNote)
                        && !a.IsDeleted)
                    .ToListAsync();

                // Generate FileUrls list for attachments
                var noteFileUrls = new List<DocumentFileResponse>();

                // Unlike incident documents there is no stored original name: the display name
                // always comes from the path, keeping everything after the first underscore (e.g.
                // "a1_site_photo.jpg" becomes "site_photo.jpg"), the whole file name when there is
                // no underscore, or an empty string when FilePath is empty.
                foreach (var attachment in attachments)
                {
                    var displayFileName = string.Empty;

                    if (!string.IsNullOrEmpty(attachment.FilePath))
                    {
                        // Extract original filename from FilePath by removing GUID prefix
                        var actualFileName = Path.GetFileName(attachment.FilePath);
                        if (actualFileName.Contains("_"))
                        {
                            var parts = actualFileName.Split('_');
                            if (parts.Length > 1)
                            {
                                displayFileName = string.Join("_", parts.Skip(1));
                            }
                    }
                        else
                        {
                            displayFileName = actualFileName;
                        }
                }

                    try
                    {
                        // Same 30-minute link and status check as for incident documents; an empty
                        // FilePath is still passed here and any failure just leaves the attachment
                        // out.
                        dynamic Response = await _fileStorage.GetFileUrlAsync(attachment.FilePath, timeOutInMinutes: 30);
                        if (Response.Status == 200)
                        {
                            noteFileUrls.Add(new DocumentFileResponse
                            {
                                Url = Response.Location,
                                FileName = displayFileName,
                                ExtensionType = Path.GetExtension(displayFileName)?.TrimStart('.') ?? string.Empty
                        });
                    }
                }
                    catch
                {
                        // Skip attachments that fail to generate presigned URL
                    }
                }

                // Note times use the same timezone and formats as the incident fields, so all
                // dates in one response read alike.
                var noteCreatedAtLocal = _timezoneHelper.ConvertToLocalTime(note.CreatedAt, timezone);

                investigationNotes.Add(new InvestigationNoteResponse
                {
                    Id = note.Id,
                    Note = note.Note,
                    CreatedBy = note.CreatedBy != null ? $"{note.CreatedBy.FirstName} {note.CreatedBy.LastName}".Trim() : "Unknown",
                    CreatedById = note.CreatedById,
                    CreatedAt = noteCreatedAtLocal.ToString(dateTimeString),
                    CreatedAtDate = noteCreatedAtLocal.ToString(dateFormat),
                    CreatedAtTime = noteCreatedAtLocal.ToString(timeFormat),
                    FileUrls = noteFileUrls
                });
            }

            // Notes are attached only after every note and attachment has been processed.
            response.InvestigationNotes = investigationNotes;

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            // The full exception is logged, while the response carries only the inner exception's
            // message when there is one, otherwise the outer message.
            _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
