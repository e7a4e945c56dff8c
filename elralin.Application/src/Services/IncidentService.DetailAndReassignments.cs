/*
 * Assembles the full detail view of one incident and builds a dated history of investigator
 * reassignments from audit logs. GetIncidentDetailAsync first checks that the caller is
 * authenticated and that the incident belongs to the caller's parent. It then loads the related
 * users, breach, investigation, media attachments, compliance documents, breach notification
 * status and investigation notes, and maps them into a single response. Dates are formatted with
 * the current user's timezone, date format and time format from the timezone provider.
 * GetReassignmentHistoryAsync works on audit logs passed in by the caller and looks up users and
 * roles through the shared _context.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Application.Notifications.ComplianceManagement;
using elralin.Application.Responses.LMS;
using elralin.Domain.Entities.CommandCenterAggregate;
using elralin.Domain.Entities.ComplianceManagement.Breach;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Exceptions;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.DbContext;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Exceptions;
using elralin.Shared.Result;

namespace elralin.Application.Services;

public partial class IncidentService : IIncidentService, IAppService
{
    /// <summary>
    /// Builds the reassignment history with properly formatted dates
    /// </summary>
    private async Task<List<IncidentHistoryEntryResponse>> GetReassignmentHistoryAsync(
        List<IncidentAuditLog> auditLogs,
        Guid parentId,
        string userTimezone,
        string userDateFormat,
        string userTimeFormat)
    {
        var reassignmentHistory = new List<IncidentHistoryEntryResponse>();
        // Only Reassign actions are kept, in ascending timestamp order, so the returned entries
        // run from oldest to newest.
        var reassignmentLogs = auditLogs
            .Where(log => log.Action == IncidentActionEnum.Reassign)
            .OrderBy(log => log.Timestamp)
            .ToList();

        foreach (var log in reassignmentLogs)
        {
            // The payload comes from the log's stored JSON, and its NewInvestigatorId and Reason
            // feed the entry built below.
            var payload = ParseReassignmentPayload(log.PayloadJson);

            // A log with no parsable payload or no new investigator id is skipped without logging,
            // so the history can hold fewer entries than there are Reassign logs.
            if (payload?.NewInvestigatorId == null)
                continue;

            // Get the NEW investigator (who received it)
            var newInvestigatorUser = await _context.Users
                .FirstOrDefaultAsync(u => u.Id == payload.NewInvestigatorId.Value);

            // If the receiving user can no longer be found, the whole entry is dropped rather than
            // shown with a blank name.
            if (newInvestigatorUser == null)
                continue;

            // fromRole is the role of the user who performed the reassignment (log.UserId), not of
            // the previous investigator. Both roles are resolved against the same parentId. Each
            // log costs up to three sequential queries: the user and two role lookups.
            var fromRole = await GetUserRoleAsync(log.UserId, parentId);
            var toRole = await GetUserRoleAsync(payload.NewInvestigatorId.Value, parentId);

            // This relies on log.User having been loaded with the log; if it is null the entry
            // shows "Unknown". Trim removes the stray space when one name part is empty, e.g. "Ana
            // " becomes "Ana".
            var performedBy = log.User != null
                ? $"{log.User.FirstName} {log.User.LastName}".Trim()
                : "Unknown";
            var reassignedTo = $"{newInvestigatorUser.FirstName} {newInvestigatorUser.LastName}".Trim();

            // One formatting call yields three strings, which are reused for both the general
            // timestamp fields and the Reassigned* fields below.
            var (formattedTimestamp, formattedDate, formattedTime) = FormatHistoryDate(
                log.Timestamp,
                userTimezone,
                userDateFormat,
                userTimeFormat
            );

            // Status is set to Open with display name "Open" on every reassignment entry, whatever
            // the incident's current status is.
            reassignmentHistory.Add(new IncidentHistoryEntryResponse
            {
                Id = log.Id,
                EntryType = IncidentHistoryEntryTypeEnum.ReassignmentEvent,
                Description = $"{performedBy} reassigned investigation",
                UserName = performedBy,
                UserRole = fromRole,
                Timestamp = log.Timestamp,
                FormattedTimestamp = formattedTimestamp,
                FormattedDate = formattedDate,
                FormattedTime = formattedTime,
                Status = IncidentStatusEnum.Open,
                StatusDisplayName = "Open",

                // Additional reassignment-specific data
                ReassignedTo = reassignedTo,
                ReassignedToRole = toRole,
                ReassignedAt = log.Timestamp,
                ReassignedAtFormatted = formattedTimestamp,
                ReassignedAtDate = formattedDate,
                ReassignedAtTime = formattedTime,
                ReassignmentReason = payload.Reason
            });
        }

        // Returns an empty list when no log passes the filters.
        return reassignmentHistory;
    }

    /// <summary>
    /// Returns Unauthorized when the caller is not authenticated or when the incident belongs to
    /// another parent, NotFound for an unknown id, and a 500 Failure for any exception raised after
    /// the ownership check.
    /// </summary>
    public async Task<ApiResult<IncidentDetailResponse>> GetIncidentDetailAsync(Guid incidentId)
{
    _logger.LogInformation("Getting incident detail for {IncidentId}", incidentId);

    // Both checks are needed because UserId.Value is read directly on the next statement.
    if (!_userContext.IsAuthenticated || !_userContext.UserId.HasValue)
    {
        return ApiResult<IncidentDetailResponse>.Unauthorized("User not authenticated");
    }

    // Get the user's parent ID
    var parentId = await _permissionService.GetParentIdAsync(_userContext.UserId.Value);

    // The incident is looked up by id alone. Because ownership is checked afterwards, a missing id
    // yields NotFound, while an existing incident under another parent yields Unauthorized.
    var incident = await _context.Incidents
        .FirstOrDefaultAsync(i => i.Id == incidentId);

    if (incident == null)
        return ApiResult<IncidentDetailResponse>.NotFound($"Incident with ID {incidentId} not found");

    // Tenant boundary: the incident's ParentId must equal the parent resolved for the calling
    // user.
    if (incident.ParentId != parentId)
        return ApiResult<IncidentDetailResponse>.Unauthorized("You do not have permission to view this incident");

    // Everything from here on is inside this try, so any exception is logged and turned into a
    // generic 500 result. The authorization and lookup steps above are outside it.
    try
    {
        // ========== GET RELATED DATA ==========
        var investigator = await _context.Users
            .FirstOrDefaultAsync(u => u.Id == incident.AssignedInvestigatorId);

        // BreachId is nullable; when it has no value nothing matches, breach stays null, and the
        // breach fields in the response come out null.
        var breach = await _context.Breaches
            .FirstOrDefaultAsync(b => b.Id == incident.BreachId);

        var reportedBy = await _context.Users
            .FirstOrDefaultAsync(u => u.Id == incident.ReportedByUserId);

        // Only one investigation per incident is used, whichever FirstOrDefault returns, since no
        // ordering is applied.
        var investigation = await _context.Investigations
            .FirstOrDefaultAsync(i => i.IncidentId == incidentId);

        // ========== GET USER TIMEZONE FOR FORMATTING ==========
        var userTimezone = _timezoneProvider.GetCurrentUserTimezoneId();
        // These three settings are passed to every date formatting call below.
        var userDateFormat = _timezoneProvider.GetCurrentUserDateFormat();
        var userTimeFormat = _timezoneProvider.GetCurrentUserTimeFormat();

        // ========== GET MEDIA ATTACHMENTS ==========
        var mediaFiles = await _context.Set<MediaAttachment>()
            .Where(ma => ma.EntityId == incidentId)
            .OrderByDescending(ma => ma.UploadedDate)
            .ToListAsync();

        // Attachments were loaded newest first and this loop keeps that order.
        var mediaFileResponses = new List<DocumentFileResponse>();
        foreach (var ma in mediaFiles)
        {
            // FilePath is a download route built from the incident id and the attachment id, not
            // the stored file location.
            var userFriendlyPath = $"api/media-attachments/{ma.EntityId}/{ma.Id}/download";
            
            // Format date
            var formattedDate = _dateTimeService.FormatForUser(
                ma.UploadedDate, userTimezone, userDateFormat);

            // A null result from FormatForUser becomes an empty string.
            mediaFileResponses.Add(new DocumentFileResponse
            {
                Id = ma.Id,
                DocumentId = ma.EntityId,
                FilePath = userFriendlyPath,
                FileName = ma.FileName,
                FileSizeKB = ma.FileSizeKB,
                UploadedDate = ma.UploadedDate,
                FormattedDate = formattedDate ?? ""
            });
        }

        // ========== GET DOCUMENTS ==========
        var documents = await _context.Set<ComplianceDocument>()
            .Where(d => (d.SourceId == incidentId && d.Source == DocumentSourceEnum.Incident) ||
                       (investigation != null && d.SourceId == investigation.Id && d.Source == DocumentSourceEnum.Investigation))
            .OrderByDescending(d => d.CreatedAt)
            .ToListAsync();

        // The documents come from two sources: those attached to the incident itself and, when an
        // investigation exists, those attached to the investigation.
        var documentResponses = new List<ComplianceDocumentResponse>();
        foreach (var doc in documents)
        {
            var fileResponses = new List<DocumentFileResponse>();

            // There are three cases. File entries plus a path give one response per entry; a path
            // with no entries gives a single response for the path itself; no path at all leaves
            // DocumentFiles empty.
            if (doc.DocumentFiles != null && doc.DocumentFiles.Any() &&
                !string.IsNullOrEmpty(doc.DocumentPath))
            {
                // Trailing slashes and backslashes are trimmed so the join adds exactly one
                // separator, e.g. "docs/inc/" and "a.pdf" give "docs/inc/a.pdf".
                var basePath = doc.DocumentPath?.TrimEnd('/', '\\') ?? "";

                foreach (var file in doc.DocumentFiles)
                {
                    var filePath = $"{basePath}/{file["fileName"]!.ToString()}";

                    // A missing length counts as 0. Sizes round up to whole KB: 1500 bytes is
                    // 1500/1024 ≈ 1.46, which gives 2; 0 bytes gives 0.
                    var length = Convert.ToInt32(file["length"] ?? 0);
                    var lengthInKb = (int)Math.Ceiling(length / 1024.0);

                    // The file Id is parsed from the entry's "id" and falls back to Guid.Empty
                    // when absent or not a GUID. UploadedDate and FormattedDate use the current
                    // time of this request, not a stored upload time.
                    fileResponses.Add(new DocumentFileResponse
                    {
                        Id = Guid.TryParse(file["id"]?.ToString(), out var fileId) ? fileId : Guid.Empty,
                        DocumentId = doc.Id,
                        FilePath = filePath,
                        FileName = file["fileName"]?.ToString() ?? string.Empty,
                        FileSizeKB = lengthInKb,
                        UploadedDate = DateTime.UtcNow,
                        FormattedDate = _dateTimeService.FormatForUser(
                            DateTime.UtcNow, userTimezone, userDateFormat
                        ) ?? string.Empty
                    });
                }
            }
            else if (!string.IsNullOrEmpty(doc.DocumentPath))
            {
                // Single-file fallback: the document id also serves as the file id, the size is
                // reported as 0, and the name is the last path segment. The stored
                // FormattedUploadDate wins over freshly formatting UploadDate.
                fileResponses.Add(new DocumentFileResponse
                {
                    Id = doc.Id,
                    DocumentId = doc.Id,
                    FilePath = doc.DocumentPath,
                    FileName = Path.GetFileName(doc.DocumentPath),
                    FileSizeKB = 0,
                    UploadedDate = doc.UploadDate,
                    FormattedDate = doc.FormattedUploadDate ?? _dateTimeService.FormatForUser(
                        doc.UploadDate, userTimezone, userDateFormat
                    ) ?? string.Empty
                });
            }

            // Starts from the raw enum text, or null. GetTypeDisplayName's result replaces it only
            // when the call succeeds; any exception is swallowed and the fallback stays.
            string? userCategoryDisplayName = doc.UserCategory?.ToString();
            try
            {
                userCategoryDisplayName = GetTypeDisplayName(doc.UserCategory);
            }
            catch { }

            // DocumentSystemTypeDisplayName calls ToString on the nullable value directly, so a
            // missing type gives an empty string while DocumentSystemType itself stays null. A
            // null IsSafetyCard is reported as false.
            documentResponses.Add(new ComplianceDocumentResponse
            {
                Id = doc.Id,
                DocumentName = doc.DocumentName,
                DocumentPath = doc.DocumentPath,
                DocumentVersion = doc.DocumentVersion,
                DocumentLocation = doc.DocumentLocation,
                DocumentSystemType = doc.DocumentSystemType?.ToString(),
                DocumentSystemTypeDisplayName = doc.DocumentSystemType.ToString(),
                UserCategory = doc.UserCategory?.ToString(),
                UserCategoryDisplayName = userCategoryDisplayName,
                CustomCategoryName = doc.CustomCategoryName,
                Tags = doc.Tags,
                UploadDate = doc.UploadDate,
                FormattedUploadDate = doc.FormattedUploadDate,
                LocalCreationDate = doc.LocalCreationDate,
                CreationDate = doc.CreatedAt,
                ProcessingInBackground = doc.ProcessingInBackground,
                Source = doc.Source,
                SourceId = doc.SourceId,
                SourceDisplayName = doc.Source.ToString(),
                Status = doc.Status,
                StatusDisplayName = doc.Status.ToString(),
                RetryCount = doc.RetryCount,
                IsSafetyCard = doc.IsSafetyCard ?? false,
                AdditionRemarks = doc.AdditionRemarksForSafetyCard,
                PackName = doc.PackName,
                ProcessingTime = doc.TotalDurationInSeconds,
                Weight = doc.Weight,
                WithEvidence = doc.WithEvidence,
                DocumentFiles = fileResponses
            });
        }

        // ========== GET BREACH NOTIFICATION STATUS ==========
        bool? hasRequiredNotifications = null;
        // Both values stay null when the incident has no breach or no qualifying notification,
        // which keeps "not applicable" distinct from false.
        BreachNotificationStatusEnum? breachNotificationStatus = null;

        if (incident.BreachId.HasValue)
        {
            // Only active, unread SendReport notifications for this incident's breach count.
            var breachNotifications = await _context.SystemNotification
                .Where(n => n.BreachId == incident.BreachId.Value &&
                           n.NotificationType == SystemNotificationTypeFlag.SendReport &&
                           n.IsActive &&
                           !n.IsRead)
                .ToListAsync();

            // With no qualifying notifications the status service is not called and both values
            // remain null.
            if (breachNotifications.Count >0)
            {
                // The per-notification statuses come from the notification service.
                // hasRequiredNotifications is true only if some result is waiting for a safety
                // card response and has isSafetyCardsFinished equal to false.
                var statusResults = await _systemNotificationService.GetBreachNotificationStatuses(breachNotifications);
                
                // Check if any breach is still waiting for response
                hasRequiredNotifications = statusResults.Any(s => 
                    s.isSafetyCardsFinished == false && 
                    s.Status == BreachNotificationStatusEnum.WaitingforresponseofSafteyCard);

                // Get the overall status (prefer waiting status if any exist)
                if (statusResults.Any())
                {
                    // A waiting status takes priority; otherwise the first result's status is
                    // used. E.g. [Completed, Waiting] gives Waiting, and [A, B] with no Waiting
                    // gives A.
                    breachNotificationStatus = statusResults.Any(s => 
                        s.Status == BreachNotificationStatusEnum.WaitingforresponseofSafteyCard)
                        ? BreachNotificationStatusEnum.WaitingforresponseofSafteyCard
                        : statusResults.First().Status;
                }
                else
                {
                    // Notifications existed but the service returned no statuses, so the breach is
                    // reported as Completed.
                    breachNotificationStatus = BreachNotificationStatusEnum.Completed;
                }
            }
        }

        // ========== GET INVESTIGATION NOTES ==========
        var investigationNotes = new List<InvestigationNoteResponse>();
        // Notes are read only when an investigation exists; otherwise the response carries an
        // empty list.
        if (investigation != null)
        {
            // The notes block has its own try, so a query failure is logged and the rest of the
            // detail is still returned, with whatever notes were read before the failure.
            try
            {
                // The command is created on the DbContext's own connection; only the command is
                // disposed here, not the connection.
                await using var command = _context.Database.GetDbConnection().CreateCommand();

                // Query for investigation notes
                command.CommandText = @"
            SELECT 
                n.Id,
                n.InvestigationId,
                n.CreatedAt,
                n.UpdatedAt,
                n.CreatedBy,
                n.UpdatedBy,
                n.NotesText,
                n.All_Section_Details,
                n.IsDisabled
            FROM 
                InvestigationNotes n
            WHERE 
                n.InvestigationId = @investigationId
                AND n.IsDeleted = 0
            ORDER BY 
                n.CreatedAt DESC";

                // Create parameter object
                var parameter = command.CreateParameter();
                // The investigation id is bound as a parameter rather than spliced into the SQL
                // text. The query returns non-deleted notes, newest first.
                parameter.ParameterName = "@investigationId";
                parameter.Value = investigation.Id;
                command.Parameters.Add(parameter);

                // The connection is opened only if it is not already open, and it is left open
                // afterwards.
                if (command.Connection?.State != System.Data.ConnectionState.Open)
                    await command.Connection!.OpenAsync();

                await using var reader = await command.ExecuteReaderAsync();

                // Each row is processed in its own try, so one bad row is logged and skipped while
                // the other rows continue.
                while (await reader.ReadAsync())
                {
                    try
                    {
                        // Columns are read by name through GetOrdinal. Id, IsDisabled and
                        // CreatedAt are read without a null check, so a null in any of them throws
                        // and that row is dropped.
                        var note = new InvestigationNoteResponse
                        {
                            Id = reader.GetGuid(reader.GetOrdinal("Id")),
                            NotesText = reader.IsDBNull(reader.GetOrdinal("NotesText"))
                                ? null
                                : reader.GetString(reader.GetOrdinal("NotesText")),
                            IsDisabled = reader.GetBoolean(reader.GetOrdinal("IsDisabled")),
                            CreatedAt = reader.GetDateTime(reader.GetOrdinal("CreatedAt")),
                            UpdatedAt = reader.IsDBNull(reader.GetOrdinal("UpdatedAt"))
                                ? null
                                : reader.GetDateTime(reader.GetOrdinal("UpdatedAt")),
                            CreatedBy = reader.IsDBNull(reader.GetOrdinal("CreatedBy"))
                                ? null
                                : reader.GetString(reader.GetOrdinal("CreatedBy")),
                            UpdatedBy = reader.IsDBNull(reader.GetOrdinal("UpdatedBy"))
                                ? null
                                : reader.GetString(reader.GetOrdinal("UpdatedBy"))
                        };

                        // Try to parse DynamicFormResponse from All_Section_Details
                        if (!reader.IsDBNull(reader.GetOrdinal("All_Section_Details")))
                        {
                            try
                            {
                                var jsonString = reader.GetString(reader.GetOrdinal("All_Section_Details"));

                                // Check if it's not empty
                                if (!string.IsNullOrWhiteSpace(jsonString))
                                {
                                    // JObject.Parse throws when the text is not a JSON object, for
                                    // example an array, and that leads to the placeholder response
                                    // below.
                                    var jsonObject = JObject.Parse(jsonString);

                                    // Try to find form details within the JSON
                                    var formResponse = new DynamicFormResponse();

                                    // Map JSON properties to DynamicFormResponse
                                    if (jsonObject.TryGetValue("sectionTitle", out var sectionTitle))
                                        formResponse.SectionTitle = sectionTitle.ToString();

                                    if (jsonObject.TryGetValue("sectionDescription", out var sectionDesc))
                                        formResponse.SectionDescription = sectionDesc.ToString();

                                    // "data" must be an object whose values convert to strings;
                                    // anything else makes ToObject throw, which also leads to the
                                    // placeholder.
                                    if (jsonObject.TryGetValue("data", out var jdata))
                                    {
                                        var result = jsonObject[ "data"].ToObject<Dictionary<string, string>>();
                                        formResponse.Data = result;
                                    }

                                    // Keys missing from the JSON leave the matching properties at
                                    // their defaults.
                                    note.DynamicFormResponse = formResponse;
                                }
                            }
                            catch (Exception jsonEx)
                            {
                                // On a parse failure the note is still kept, with a placeholder
                                // form whose error entry sits in InvestigationNotes rather than
                                // Data.
                                _logger.LogWarning(jsonEx,
                                    "Failed to parse All_Section_Details as DynamicFormResponse for note {NoteId}",
                                    note.Id);
                                // If parsing fails, create an empty DynamicFormResponse
                                note.DynamicFormResponse = new DynamicFormResponse
                                {
                                    SectionTitle = "Parsing Error",
                                    SectionDescription = "Failed to parse form data",
                                    InvestigationNotes = new Dictionary<string, string>()
                                    {
                                        { "Error", "Invalid JSON format" }
                                    }
                                };
                            }
                        }
                        else
                        {
                            // No form data
                            note.DynamicFormResponse = null;
                        }

                        // Reached for valid, empty and unparsable form data alike; only an
                        // exception outside the inner JSON try prevents the add.
                        investigationNotes.Add(note);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error processing note row");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error fetching investigation notes via raw SQL");
            }
        }

        // ========== GET INVESTIGATOR'S FULL NAME ==========
        var investigatorName = investigator != null
            ? $"{investigator.FirstName} {investigator.LastName}".Trim()
            : "Not Assigned";

        
        // The next available actions are derived from the incident status by IncidentActions and
        // sent to the client as a string.
        var incidentGuid = IncidentActions.MapFromIncidentStatus(incident.Status);

        // ========== MAP TO RESPONSE ==========
        var response = new IncidentDetailResponse
        {
            Id = incident.Id,
            UID = $"INC-{incident.Id}",
            Category = incident.Category,
            CategoryDisplayName = incident.Category.ToString(),
            IncidentDate = incident.IncidentDate,
            ReportedDate = incident.ReportedDate,
            FormattedReportedDate = incident.FormattedReportedDate,
            ResolvedDate =  incident.ResolvedDate,
            ReportedByUserId = incident.ReportedByUserId,
            ReportedByName = reportedBy != null
                ? $"{reportedBy.FirstName} {reportedBy.LastName}".Trim()
                : "Unknown",
            Location = incident.Location,
            What = incident.What,
            Why = incident.Why,
            Impact = incident.Impact,
            Outcome = incident.Outcome,
            Status = incident.Status,
            StatusDisplayName = incident.Status.ToString(),
            CreatedAt = incident.CreatedAt,
            UpdatedAt = incident.UpdatedAt,
            ProcessingInBackground = incident.ProcessingInBackground,

            NextActions = incidentGuid.ToString(),

            // Investigator Info
            InvestigatorId = incident.AssignedInvestigatorId,
            InvestigatorName = investigatorName,

            // Breach Info
            BreachName = breach?.ShortDescription,
            BreachOriginalName = breach?.BreachName,
            BreachId = incident.BreachId,
            BreachStatus = breach?.Status.ToString(),
            BreachStatusDisplayName = breach?.Status.ToString(),
            HasRequiredNotifications = hasRequiredNotifications,
            BreachNotificationStatus = breachNotificationStatus,

            // Media Files
            MediaFiles = mediaFileResponses,

            // Documents
            Documents = documentResponses,

            // Investigation Notes
            InvestigationNotes = investigationNotes
        };

        // Both collections may be empty, and the breach and investigator fields fall back to null,
        // "Not Assigned" or "Unknown" as computed above.
        return ApiResult<IncidentDetailResponse>.Success(response);
    }
    catch (Exception ex)
    {
        // The log entry records the exception but not the incident id; the caller receives only a
        // generic message with status 500.
        _logger.LogError(ex, "Error getting incident detail");
        return ApiResult<IncidentDetailResponse>.Failure("Failed to get incident detail", 500);
    }
}
}
