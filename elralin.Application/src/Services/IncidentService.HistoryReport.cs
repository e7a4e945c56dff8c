/*
 * Builds an incident's history for screen display and for a text summary report, and holds the
 * helpers those builders share. GetAllHistory and GetIncidentHistoryReport both start from an
 * IncidentHistory bundle holding the incident, its audit logs, notes, note users and resolution.
 * They pass it through the same builders for investigation start, report creation, status changes,
 * reassignments, notes, resolution and per-action system notes. GetAllHistory returns the merged
 * entries sorted by time, while GetIncidentHistoryReport keeps them in a response object and feeds
 * selected entries to GenerateSummaryReport. The queries, the notification rollup and the
 * transactional status write in UpdateStatusOnResolveResolutionAsync all go through the one
 * injected database context.
 */
using FluentEmail.Core;

using MediatR;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using elralin.Application.Commands.ComplianceManagement;
using elralin.Application.DTOs.ComplianceManagement.Incident;
using elralin.Application.Interfaces;
using elralin.Application.Queries.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Abstractions;

using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using elralin.Application.Events.ComplianceManagement;
using elralin.Domain.Entities.UserAggregate;

using static System.Runtime.InteropServices.JavaScript.JSType;

using static elralin.Application.Services.TenantService;
using elralin.Application.Helpers;
using Microsoft.Extensions.DependencyInjection;
using elralin.Application.Services.RiskManagement;
using elralin.Domain.Entities.ComplianceManagement.Escalation;
using elralin.Shared.CustomException;

namespace elralin.Application.Services
{
    public partial class IncidentService:IIncidentService, IAppService
    {
        /// <summary>
        /// Sets each item's Notification text in place from the parent's breach notification
        /// settings, and returns nothing. For one incident, rows marked not applicable are ignored.
        /// Any remaining Pending row gives "Pending", and remaining rows with no Pending give
        /// "Completed". Example: rows [not applicable, Pending] give "Pending"; rows [not
        /// applicable, not applicable] give "-"; an incident with no rows also gives "-".
        /// </summary>
        private async Task ComputeNotificationRollupAsync(Guid parentId, List<IncidentResponse> response)
        {
            // A null or empty list returns at once, so no query is sent.
            if (response == null || response.Count == 0) return;

            // Any failure, including one in the query, is logged and swallowed. Callers get their
            // list back, and items not yet reached keep whatever Notification value they already
            // had.
            try
            {
                // All ids go into one query, which EF Core translates to a single IN filter
                // instead of one round trip per incident.
                var incidentIds = response.Select(i => i.Id).ToList();
                // A setting counts only when it is not deleted and is owned by parentId, so
                // another organisation's rows for the same incident id are ignored. The
                // three-column projection and AsNoTracking keep the read light, since these rows
                // are never changed.
                var settings = await _context.BreachNotificationSettings
                    .AsNoTracking()
                    .Where(s => incidentIds.Contains(s.IncidentId)
                             && !s.IsDeleted
                             && s.UserId == parentId)
                    .Select(s => new { s.IncidentId, s.IsNotApplicable, s.Status })
                    .ToListAsync();

                // Grouping turns the flat rows into one list per incident id, so each response
                // item is looked up once instead of rescanning every row.
                var byIncident = settings
                    .GroupBy(s => s.IncidentId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                foreach (var item in response)
                {
                    // An incident with no settings rows shows "-" rather than Pending or
                    // Completed.
                    if (!byIncident.TryGetValue(item.Id, out var rows) || rows == null || rows.Count == 0)
                    {
                        item.Notification = "-";
                        continue;
                    }

                    // Rows flagged IsNotApplicable drop out before the status test, so an incident
                    // whose rows are all not applicable also shows "-".
                    var applicable = rows.Where(r => !r.IsNotApplicable).ToList();
                    if (applicable.Count == 0)
                    {
                        item.Notification = "-";
                        continue;
                    }

                    // One pending applicable row is enough for "Pending". Once no row is pending,
                    // every other status value counts toward "Completed".
                    var hasPending = applicable
                        .Any(r => r.Status == BreachNotificationStatusEnum.Pending);
                    item.Notification = hasPending ? "Pending" : "Completed";
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the return value does not show that the
                // rollup failed.
                _logger.LogError(ex, "Error computing Notification rollup. Message: {Message}", ex.Message);
            }
        }
        /// <summary>
        /// The one database context behind the queries here and the transactional write in
        /// UpdateStatusOnResolveResolutionAsync. An EF Core context is not thread-safe, so its
        /// calls must not overlap.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly ILogger<IncidentService> _logger;
        /// <summary>
        /// Handed to IncidentNotificationService when a resolved status is notified.
        /// </summary>
        private readonly IApplicationUrlService _urlService;
        /// <summary>
        /// Supplies the timezone, date format and time format that GetIncidentHistoryReport uses.
        /// </summary>
        private readonly ILocationAccessPolicy _locationAccessPolicy;
        /// <summary>
        /// Handed to IncidentNotificationService together with the URL service.
        /// </summary>
        private readonly IDocumentManagerService _documentManagerService;
        /// <summary>
        /// Stores the injected services. Nothing is queried until a method runs.
        /// </summary>
        public IncidentService(ApplicationDbContext context, ILogger<IncidentService> logger, IApplicationUrlService urlService, ILocationAccessPolicy locationAccessPolicy,IDocumentManagerService documentManagerService)
        {
            _context = context;
            _logger = logger;
            _urlService = urlService;
            _locationAccessPolicy = locationAccessPolicy;
            _documentManagerService = documentManagerService;
        }
        /// <summary>
        /// Builds the full history for one incident as a flat list, oldest first. Each builder adds
        /// its own entries and one final sort merges them, so the call order below matters only for
        /// entries with equal timestamps. A caller that passes no formats gets UTC with yyyy-MM-dd
        /// and HH:mm as the starting patterns, which FormatHistoryDate then adjusts.
        /// </summary>
        public async Task<List<IncidentHistoryEntryResponse>> GetAllHistory(IncidentHistory entry,
    string userTimezone = "UTC",
    string userDateFormat = "yyyy-MM-dd",
    string userTimeFormat = "HH:mm")
        {
            List<IncidentHistoryEntryResponse> incidentHistoryEntryResponses = new List<IncidentHistoryEntryResponse>();
            var auditLogs = entry.IncidentAuditLog;
            // A bundle with no audit log list yields an empty history, and no report or user
            // lookups are made.
            if (auditLogs == null)
            {
                return new List<IncidentHistoryEntryResponse>();
            }

            // The root report supplies the name used by the reported entry. A report type outside
            // the four handled cases throws ArgumentException, which is not caught here and fails
            // the whole call.
            var report = await GetRootReport(entry.Incident.ReportType, entry.Incident.InvestigationReportId);

            // 0. Investigation Started - Based on investigator assignment
            var investigationStart = await CreateInvestigationStartEntry(entry.Incident, auditLogs, entry.Parent.Id, userTimezone, userDateFormat, userTimeFormat);
            // The start entry is absent when there is no StatusUpdated log and the incident is not
            // Investigating, or when no user can be found.
            if (investigationStart != null) incidentHistoryEntryResponses.Add(investigationStart);

            // 1. Incident Reported - Based on actual creation time
            var reportStart = await GetRootReportCreation(
                entry.Incident.ReportType,
                entry.Incident,
                report,
                userTimezone,
                userDateFormat,
                userTimeFormat);
           // The reported entry depends on a Created audit log read from the database, not on the
           // logs in the bundle, so it can be absent even when the bundle has logs.
           if(reportStart!=null)incidentHistoryEntryResponses.Add (reportStart);

            // 2. Status Changes
            var statusChanges = GetStatusChanges(auditLogs, userTimezone, userDateFormat, userTimeFormat);
            // Primary and secondary workflow status changes come back oldest first, but the final
            // sort decides their place anyway.
            incidentHistoryEntryResponses.AddRange(statusChanges);

            //3. Reassignments
            var reassignments =await GetReassignments(auditLogs, userTimezone, userDateFormat, userTimeFormat, entry.RootIncidentId);
            // Reassignment entries carry the users the change was from and to. The last argument
            // is the id used for those users' role lookups.
            incidentHistoryEntryResponses.AddRange(reassignments);

            // 4. Investigation Notes
            var investigationNotes = GetInvestigationNotes(entry.InvestigationNotes, entry.Users, userTimezone, userDateFormat, userTimeFormat);
            // Notes come out in the bundle's order, and the final sort places them by CreatedAt.
            incidentHistoryEntryResponses.AddRange(investigationNotes);

            // 5. Resolution
            if (entry.Resolution != null)
            {
                // This is null when there is no resolve or approve log, or no note user with the
                // resolution's version. In that case no resolution entry is added.
                var resolution = await GetResolution(auditLogs, entry.Resolution, entry.Users, userTimezone, userDateFormat, userTimeFormat);
                if (resolution != null)
                    incidentHistoryEntryResponses.Add(resolution);
            }

            // 6. Closure
            var investigationClosed = CreateSpecificActionEntry(
                auditLogs,
                IncidentActionEnum.InvestigationMarkedAsClosed,
                userTimezone, userDateFormat, userTimeFormat,
                p => $"Incident closed - {ExtractInvestigationClosedReason(p) ?? "No closure reason specified"}",
                p => ExtractInvestigationClosedReason(p));
            // Each close action produces one SystemNote entry per matching log. The text after "
            // Reason: " in the log's Reason becomes the description suffix, and a Reason without
            // that marker reads "No closure reason specified".
            incidentHistoryEntryResponses.AddRange(investigationClosed);
            var closure = CreateSpecificActionEntry(
                auditLogs,
                IncidentActionEnum.IncidentClosed,
                userTimezone, userDateFormat, userTimeFormat,
                p => $"Incident closed - {ExtractClosureReason(p) ?? "No closure reason specified"}",
                p => ExtractClosureReason(p));
            // Example: a Reason of "Closed Reason: duplicate" gives "Incident closed - duplicate".
            incidentHistoryEntryResponses.AddRange(closure);

            var breach = CreateSpecificActionEntry(auditLogs, IncidentActionEnum.BreachAssessmentStatusUpdated, userTimezone, userDateFormat, userTimeFormat,
                      p => $"Breach Assessment completed - {ExtractBreachReason(p)}",
                                 p => ExtractBreachReason(p));
            // Each breach assessment status log becomes one SystemNote entry that keeps the log's
            // raw old and new values.
            incidentHistoryEntryResponses.AddRange(breach);

            var impactAssessment = CreateSpecificActionEntry(auditLogs, IncidentActionEnum.ImpactAssessmentStatusUpdated, userTimezone, userDateFormat, userTimeFormat,
                      p => $"Impact Assessment completed - {ExtractImpactReason(p)}",
                                 p => ExtractImpactReason(p));
            incidentHistoryEntryResponses.AddRange(impactAssessment);

            // 7. Reopen
            var reopen = CreateSpecificActionEntry(auditLogs, IncidentActionEnum.IncidentReopened, userTimezone, userDateFormat, userTimeFormat,
                p => $"Incident Reopened - {ExtractReopenReason()}",
                p => ExtractReopenReason());
            // Each reopen log adds one SystemNote entry with that log's performer and timestamp.
            incidentHistoryEntryResponses.AddRange(reopen);

            // All builders' entries merge here, ordered oldest first by raw Timestamp. LINQ
            // OrderBy is stable, so entries with equal timestamps keep the order in which they
            // were added above.
            incidentHistoryEntryResponses = incidentHistoryEntryResponses.OrderBy(x => x.Timestamp).ToList();

            // After sorting, the earliest entry gets the "Incident Reported - " prefix, whichever
            // builder made it. Example: an earliest entry reading "General Incident Report"
            // becomes "Incident Reported - General Incident Report". An empty list passes through
            // unchanged.
            int count = 0;
            foreach (var item in incidentHistoryEntryResponses)
            {
                if (count == 0)
                {
                    item.Description = "Incident Reported - " + item.Description;
                }
                count++;
            }
            return incidentHistoryEntryResponses;
        }

        /// <summary>
        /// Takes the investigation start from the earliest StatusUpdated log in the given list,
        /// whatever status that log moved to. With no such log, an entry is still made when the
        /// incident is currently Investigating, using the investigator and the incident's own
        /// dates.
        /// </summary>
        private async Task<IncidentHistoryEntryResponse> CreateInvestigationStartEntry(
    Incident incident,
    List<IncidentAuditLog> auditLogs,
    Guid parentId,
    string userTimezone, string userDateFormat, string userTimeFormat)
        {
            // Check if investigation has started (based on status change OR investigator assignment)
            var investigationStartLog = auditLogs
                .Where(log => log.Action == IncidentActionEnum.StatusUpdated)
                .OrderBy(log => log.Timestamp)
                .FirstOrDefault();

            // If no investigation start log and incident isn't in investigating status, skip
            if (investigationStartLog == null && incident.Status != IncidentStatusEnum.Investigating)
                return null;

            // The time falls back in order: the log's Timestamp, then UpdatedAt, then CreatedAt.
            // Example: with no log and a null UpdatedAt, the entry uses CreatedAt.
            var timestamp = investigationStartLog?.Timestamp    ?? incident.UpdatedAt?? incident.CreatedAt;
            // The log's user wins over the investigator. With neither, no entry is made, even when
            // the incident is Investigating.
            var user = investigationStartLog?.User ?? incident.InvestigatorUser;
            if(user==null)
            {
                return null;
            }
            // The role is looked up against parentId.
            var userRole = await GetUserRoleAsync(user.Id, parentId);
            var userName = $"{user.FirstName} {user.LastName}".Trim();
            var formattedDates = FormatHistoryDate(timestamp, userTimezone, userDateFormat, userTimeFormat);

            // Without a log the Id is a new Guid, so it differs between calls for the same
            // incident.
            return new IncidentHistoryEntryResponse
            {
                Id = investigationStartLog?.Id ?? Guid.NewGuid(),
                EntryType = IncidentHistoryEntryTypeEnum.InvestigationStarted,
                Description = $"Investigation started by {userName}",
                UserName = userName,
                UserRole = userRole,
                Timestamp = timestamp,
                FormattedTimestamp = formattedDates.FormattedTimestamp,
                FormattedDate = formattedDates.FormattedDate,
                FormattedTime = formattedDates.FormattedTime,
                Status = IncidentStatusEnum.Investigating,
                StatusDisplayName = "Investigating",
                InvestigationStartedAt = timestamp,
                InvestigationStartedAtFormatted = formattedDates.FormattedTimestamp
            };
        }

        /// <summary>
        /// Makes the reported entry from the earliest Created audit log for the incident, read
        /// straight from the database together with its user. Timestamp is the log time, while
        /// ReportedAt prefers the incident's ReportedAt and falls back to CreatedAt, so the two can
        /// differ.
        /// </summary>
        private async Task<IncidentHistoryEntryResponse?> BuildRootReportCreationAsync(
    ReportType type,
    Incident incident,
    AllReportsRootResponse report,
    string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var auditLog = await _context.IncidentAuditLogs
                .AsNoTracking()
                .Include(a => a.User)
                .Where(a => a.IncidentId == incident.Id
                    && a.Action == IncidentActionEnum.Created)
                .OrderBy(a => a.Timestamp)
                .FirstOrDefaultAsync();

            // No Created log means no reported entry, even when the incident has a reporter.
            if (auditLog == null)
            {
                return null; 
            }

            // The log's user is preferred, and the incident's ReporterUser is the fallback.
            var user = auditLog?.User ?? incident?.ReporterUser;
            if (user == null)
            {
                return null;
            }

            // The role is looked up against the incident's company id.
            var userRole = await GetUserRoleAsync(user.Id, incident.CompanyId);
            var userName = $"{user.FirstName} {user.LastName}".Trim();
            var formattedDates = FormatHistoryDate(auditLog.Timestamp, userTimezone, userDateFormat, userTimeFormat);

            // Description and ToValue both carry the report name, for example "Whistleblower
            // Report", and the Id is new on every call.
            return new IncidentHistoryEntryResponse
            {
                Id = Guid.NewGuid(),
                EntryType = IncidentHistoryEntryTypeEnum.Reported,
                Description = report.ReportName,
                FromValue = null,
                ToValue = report.ReportName,
                UserName = userName,
                UserRole = userRole,
                Timestamp = auditLog.Timestamp,
                FormattedTimestamp = formattedDates.FormattedTimestamp,
                FormattedDate = formattedDates.FormattedDate,
                FormattedTime = formattedDates.FormattedTime,
                ReportedAt = (incident.ReportedAt ?? incident.CreatedAt),
                ReportedAtFormatted = formattedDates.FormattedTimestamp
            };
        }
        /// <summary>
        /// Builds one StatusChanged entry for each primary or secondary workflow status log, oldest
        /// first. Example: OldValue "IncidentStatus: Open" and NewValue "IncidentStatus: Resolved"
        /// on a StatusUpdated log give "Status changed from Open to Resolved", FromValue "Open",
        /// ToValue "Resolved" and the display name "Resolved".
        /// </summary>
        private List<IncidentHistoryEntryResponse> GetStatusChanges(
    List<IncidentAuditLog> auditLogs,
    string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var responses = auditLogs
                .Where(log => log.Action == IncidentActionEnum.StatusUpdated || log.Action == IncidentActionEnum.SecondaryPrimaryStatusUpdated)
                .OrderBy(log => log.Timestamp)
                .Select(log =>
                {
                    // log.User and log.Incident must be loaded on every log, because both are
                    // dereferenced for the role lookup in the incident's company.
                    var userRole = GetUserRoleAsync(log.User.Id, log.Incident.CompanyId).Result;
                    var userName = $"{log.User?.FirstName} {log.User?.LastName}".Trim();
                    // Values that fail to parse become null. That shows as an empty gap in the
                    // description, a null FromValue or ToValue, and the display name "Unknown".
                    var oldStatus = ExtractOldStatus(log.OldValue);
                    var newStatus = ExtractNewStatus(log.NewValue);
                    // Any action other than StatusUpdated, which here means
                    // SecondaryPrimaryStatusUpdated, gets the "Secondary workflow: " prefix.
                    var description = GetStatusChangeDescription(oldStatus, newStatus, log.Action != IncidentActionEnum.StatusUpdated);
                    var formattedDates = FormatHistoryDate(log.Timestamp, userTimezone, userDateFormat, userTimeFormat);

                    return new IncidentHistoryEntryResponse
                    {
                        Id = log.Id,
                        EntryType = IncidentHistoryEntryTypeEnum.StatusChanged,
                        Description = description,
                        FromValue = oldStatus?.ToString(),
                        ToValue = newStatus?.ToString(),
                        UserName = userName,
                        UserRole = userRole,
                        Timestamp = log.Timestamp,
                        FormattedTimestamp = formattedDates.FormattedTimestamp,
                        FormattedDate = formattedDates.FormattedDate,
                        FormattedTime = formattedDates.FormattedTime,
                        Status = newStatus,
                        StatusDisplayName = GetStatusDisplayName(newStatus)
                    };
                })
                .ToList();

            return responses;
        }
        /// <summary>
        /// Builds one AssigneeChanged entry, oldest first, for each regional risk manager
        /// reassignment, investigator change or reporter change log. The from and to values are
        /// resolved to users by email where possible.
        /// </summary>
        private async Task<List<IncidentHistoryEntryResponse>> GetReassignments(List<IncidentAuditLog> auditLogs, string userTimezone, string userDateFormat,
     string userTimeFormat,Guid parentId)
        {
            var reassignmentLogs = new List<IncidentHistoryEntryResponse>();
            var logs = auditLogs
                    .Where(log=> log.Action ==IncidentActionEnum.ReassignToRegionalRiskManager ||
                                log.Action == IncidentActionEnum.AssignedInvestigatorUpdated||
                                log.Action == IncidentActionEnum.AssignedReporterUpdated)
                .OrderBy(log => log.Timestamp)
                .ToList();

            foreach (var log in logs)
            {
                // The performer's role comes from the incident's company, so log.User and
                // log.Incident must be loaded.
                var userRole1 = await GetUserRoleAsync(log.User.Id, log.Incident.CompanyId);
                var userName = $"{log.User?.FirstName} {log.User?.LastName}".Trim();
                // The from and to values come from the log's old and new values and are then
                // treated as email addresses for the user lookups below.
                var parsed = ParseReassignmentPayload(log.OldValue, log.NewValue);
                var fromEmail = parsed.from;
                var toEmail = parsed.to;

                // Each log costs two user lookups by exact email match, both read without
                // tracking.
                var fromUser = await _context.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Email == fromEmail);
                var toUser = await _context.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Email == toEmail);

                // A value that matches no user leaves the role as an empty string and the name as
                // the raw value itself.
                var fromRole = fromUser != null ? await GetUserRoleAsync(fromUser.Id, parentId) : "";
                var toRole = toUser != null ? await GetUserRoleAsync(toUser.Id, parentId) : "";

                var fromName = fromUser != null ? $"{fromUser.FirstName} {fromUser.LastName}".Trim() : fromEmail;
                var toName = toUser != null ? $"{toUser.FirstName} {toUser.LastName}".Trim() : toEmail;
                var description = string.Empty;
          
                // The action picks the description. Investigator changes read "Assignee changed",
                // reporter changes read "Reported changed", and regional risk manager
                // reassignments read " Workflow changed" with a leading space. Example: an
                // investigator change from a user named A B to an unmatched value V reads
                // "Assignee changed from A B to V".
                if(log.Action ==IncidentActionEnum.AssignedInvestigatorUpdated)
                {
                    description = $"Assignee changed from { fromName } to { toName }";
                }
                else if(log.Action == IncidentActionEnum.AssignedReporterUpdated)
                {
                    description = $"Reported changed from { fromName} to {toName}";
                }
                else description = $" Workflow changed from { fromName } to { toName }";
                    
                var formattedDates = FormatHistoryDate(log.Timestamp, userTimezone, userDateFormat, userTimeFormat);

                // FromUser and ToUser are attached so GenerateSummaryReport can split the changes
                // by the from-user's role.
                reassignmentLogs.Add(new IncidentHistoryEntryResponse
                {
                    Id = log.Id,
                    EntryType = IncidentHistoryEntryTypeEnum.AssigneeChanged,
                    Description = description,
                    FromValue = fromName,
                    ToValue = toName,
                    UserName = userName,
                    UserRole = userRole1,
                    Timestamp = log.Timestamp,
                    FormattedTimestamp = formattedDates.FormattedTimestamp,
                    FormattedDate = formattedDates.FormattedDate,
                    FormattedTime = formattedDates.FormattedTime,
                    FromUser=fromUser,
                    ToUser=toUser
                });
            }

            return reassignmentLogs;
        }

        /// <summary>
        /// Turns each note into one InvestigatorNote entry, keeping the input order. The author
        /// comes from the NoteUser row whose InvestigationNoteId matches the note: its User when
        /// set, otherwise its NoteUserName. Every note must therefore have a matching NoteUser row,
        /// because NoteUserName is read from that row whenever no User is attached.
        /// </summary>
        private List<IncidentHistoryEntryResponse> GetInvestigationNotes(
    List<InvestigationNote> investigationNotes,
    List<NoteUser> noteSignatures,
    string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var responses = investigationNotes
                .Select(note =>
                {
                    var userSignature = noteSignatures
                        .FirstOrDefault(s => s.InvestigationNoteId == note.Id);

                    var user = userSignature?.User;
                    // The role comes from the note itself, not from the signature row, and a null
                    // role becomes an empty string.
                    var userRole = note.Role;
                    var userName = user != null ? $"{user.FirstName} {user.LastName}".Trim() : userSignature.NoteUserName;
                    var formattedDates = FormatHistoryDate(note.CreatedAt, userTimezone, userDateFormat, userTimeFormat);

                    var mergedContent = MergeContentWithLinks(note.Content, note.ContainLinks);
                    // The description shows the content with tags removed, while ToValue keeps the
                    // raw content.
                    var displayContent = StripHtmlTags(mergedContent);
                    var description = $"{userName} added Investigating Notes {displayContent}";
                    // LastEditedAtFormatted is relative, such as "2 hours ago", unlike the
                    // absolute timestamps. HasAttachments and AttachmentCount read false and zero
                    // when the attachment collection is null.
                    return new IncidentHistoryEntryResponse
                    {
                        Id = note.Id,
                        EntryType = IncidentHistoryEntryTypeEnum.InvestigatorNote,
                        Description = description,
                        FromValue = null,
                        ToValue = note.Content,
                        UserName = userName,
                        UserRole = userRole == null ? "" : userRole,
                        Timestamp = note.CreatedAt,
                        FormattedTimestamp = formattedDates.FormattedTimestamp,
                        FormattedDate = formattedDates.FormattedDate,
                        FormattedTime = formattedDates.FormattedTime,
                        HasAttachments = note.NoteAttachment?.Any() ?? false,
                        AttachmentCount = note.NoteAttachment?.Count ?? 0,
                        IsEdited = note.IsEdited,
                        LastEditedAt = note.LastEditedAt,
                        LastEditedAtFormatted = note.LastEditedAt.HasValue ?
                            FormatRelativeTime(note.LastEditedAt.Value) : null,
                        InvestigatorNoteType = InvestigatorNoteTypeEnum.UserAdded,
                    };
                })
                .ToList();

            return responses;
        }
        /// <summary>
        /// Builds the resolution entry. The time comes from the earliest IncidentResolved or
        /// InvestigationApproved log, and the author and role come from the note user tied to the
        /// resolution's version.
        /// </summary>
        private async Task<IncidentHistoryEntryResponse?> GetResolution(List<IncidentAuditLog> auditLogs, ComplianceManagement.Investigator.Resolution resolution,
            List<NoteUser> users, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var resolutionLog = auditLogs
                .Where(log => log.Action == IncidentActionEnum.IncidentResolved || log.Action == IncidentActionEnum.InvestigationApproved)
                .OrderBy(log => log.Timestamp)
                .FirstOrDefault();
            // The first note user whose Version equals the resolution's version is used when
            // several share it.
            var userDetails = users.Where(x => x.Version == resolution.Version).FirstOrDefault();
            // Both a matching log and a matching note user are required. Either one absent gives
            // null.
            if (resolutionLog == null || userDetails == null) return null;

            var user = userDetails.User;
            var userRole = userDetails.Role;
            var userName = $"{user?.FirstName} {user?.LastName}".Trim();
            var formattedDates = FormatHistoryDate(resolutionLog.Timestamp, userTimezone, userDateFormat, userTimeFormat);

            // ConclusionPreview is the first 100 characters with "..." always appended. A
            // 40-character conclusion gives all 40 plus "...", and an empty or null one gives
            // null. LastEditedAt takes the resolution's UpdatedAt.
            return new IncidentHistoryEntryResponse
            {
                Id = resolutionLog.Id,
                EntryType = IncidentHistoryEntryTypeEnum.Resolved,
                Description = "Incident resolved",
                FromValue = null,
                ToValue = resolution.Conclusion,
                UserName = userName,
                UserRole = userRole,
                Timestamp = resolutionLog.Timestamp,
                FormattedTimestamp = formattedDates.FormattedTimestamp,
                FormattedDate = formattedDates.FormattedDate,
                FormattedTime = formattedDates.FormattedTime,
                ResolutionId = resolution.Id,
                ConclusionText = resolution.Conclusion,
                ConclusionPreview = string.IsNullOrEmpty(resolution.Conclusion) ? null :
                    resolution.Conclusion.Substring(0, Math.Min(100, resolution.Conclusion.Length)) + "...",
                ResolutionStatus = resolution.Status,
                RootCauseAnalysis = resolution.RootCauseAnalysis,
                CorrectiveActions = resolution.CorrectiveActions,
                PreventiveMeasures = resolution.PreventiveMeasures,
                ResolutionAttachmentCount = 0,
                LastEditedAt = resolution.UpdatedAt,
                LastEditedAtFormatted = FormatHistoryDate(resolution.UpdatedAt, userTimezone, userDateFormat, userTimeFormat).FormattedTimestamp
            };
        }


        private string MergeContentWithLinks(string content, ICollection<NoteLinks> containLinks)
        {
       
            return content;
        }
        /// <summary>
        /// Builds one SystemNote entry per log with the given action, newest first, though
        /// GetAllHistory's final sort reorders them. The description delegate receives the log's
        /// raw Reason, and FromValue and ToValue copy the log's OldValue and NewValue unparsed.
        /// </summary>
        private List<IncidentHistoryEntryResponse> CreateSpecificActionEntry(
    List<IncidentAuditLog> auditLogs,
    IncidentActionEnum actionType,
    string userTimezone, string userDateFormat, string userTimeFormat,
    Func<string?, string> description,
    Func<string?, string> reasonExtractor)
        {
            var responses = auditLogs
                .Where(log => log.Action == actionType)
                .OrderByDescending(log => log.Timestamp)
                .Select(log =>
                {
                    // log.User and log.Incident must be loaded, and the role is looked up in the
                    // incident's company.
                    var userRole = GetUserRoleAsync(log.User.Id, log.Incident.CompanyId).Result;
                    var userName = $"{log.User?.FirstName} {log.User?.LastName}".Trim();
                    var formattedDates = FormatHistoryDate(log.Timestamp, userTimezone, userDateFormat, userTimeFormat);

                    return new IncidentHistoryEntryResponse
                    {
                        Id = log.Id,
                        EntryType = IncidentHistoryEntryTypeEnum.SystemNote,
                        Description = description(log.Reason),
                        FromValue = log.OldValue,
                        ToValue = log.NewValue,
                        UserName = userName,
                        UserRole = userRole,
                        Timestamp = log.Timestamp,
                        FormattedTimestamp = formattedDates.FormattedTimestamp,
                        FormattedDate = formattedDates.FormattedDate,
                        FormattedTime = formattedDates.FormattedTime,
                    };
                })
                .ToList();

            return responses;
        }

        // Utility methods

        private async Task<AllReportsRootResponse> GetRootReport(ReportType reportType,Guid investigationReportId)
        {
            // Maps the incident's report type to its report table and a fixed display name,
            // reading the record by id for its category. The record must exist, since its Category
            // is read without a null check. Any other report type throws ArgumentException.
            switch(reportType)
            {
                case ReportType.GeneralIncident:
                    {
                        var generalReport = await _context.GeneralIncidentReports.Where(x => x.Id == investigationReportId).FirstOrDefaultAsync();
                        return new AllReportsRootResponse()
                        {
                            ReportCategory = generalReport.Category,
                            ReportName = "General Incident Report"
                        };
                    }
                case ReportType.GreyListing:
                    {
                        var greyListingReport = await _context.GreyListings.Where(x => x.Id == investigationReportId).FirstOrDefaultAsync();
                        return new AllReportsRootResponse()
                        {
                            ReportCategory = greyListingReport.Category,
                            ReportName = "Greylisting Report"
                        };
                    }
                case ReportType.Whistleblower:
                    {
                        var whistleBlowerReport = await _context.WhistleblowerReports.Where(x => x.Id == investigationReportId).FirstOrDefaultAsync();
                        return new AllReportsRootResponse()
                        {
                          ReportCategory = whistleBlowerReport.Category,
                          ReportName = "Whistleblower Report"

                        };
                    }
                case ReportType.QRRReport:
                    {
                        var qrrReport = await _context.QRRReports.Where(x => x.Id == investigationReportId).FirstOrDefaultAsync();
                        return new AllReportsRootResponse()
                        {
                            ReportCategory = qrrReport.Category,
                            ReportName = "QRR Report"
                        };
                    }
                default:
                    throw new ArgumentException();

            }

        }

  
        /// <summary>
        /// Resolves a user's role name within one company from the non-deleted UserRoles rows.
        /// </summary>
        private async Task<string> GetUserRoleAsync(Guid? userId, Guid companyId)
        {
            // A null user id gives "Unknown" without a query.
            if (userId == null) return "Unknown";

            // Get user roles from UserRoles mapping
            var userRoles = await _context.UserRoles
                .Where(ur => ur.UserId == userId && !ur.IsDeleted && ur.CompanyId == companyId)
                .Select(ur => ur.Role)
                .ToListAsync();

            // A user with no non-deleted role in that company also gets "Unknown".
            if (userRoles.Count == 0) return "Unknown";

            // Prefer Risk Manager role if present, otherwise return the first role
            var preferred = userRoles.FirstOrDefault(r => r == UserRoleEnum.RegionalRiskManager)
                            ?? userRoles.First();

            // Example: the roles [another role, RegionalRiskManager] return "RegionalRiskManager".
            // Without that role the first role returned is used, and because the query has no
            // ordering, which one that is can vary.
            return preferred.ToString();
        }


        /// <summary>
        /// Reads the status name after the first colon, trimmed, so "IncidentStatus: Investigating"
        /// gives Investigating. Null text, text without a colon, or a name the enum does not know
        /// gives null. Enum.TryParse also accepts a numeric string, so "IncidentStatus: 2" parses
        /// to the value 2.
        /// </summary>
        private IncidentStatusEnum? ExtractOldStatus(string oldValue)
        {
            // Extract status from "IncidentStatus: Pending"
            var value = oldValue?.Split(':').ElementAtOrDefault(1)?.Trim();
            return Enum.TryParse<IncidentStatusEnum>(value, out var status) ? status : null;
        }

        /// <summary>
        /// Parses the new value by the same rule as ExtractOldStatus.
        /// </summary>
        private IncidentStatusEnum? ExtractNewStatus(string newValue)
        {
            // Extract status from "IncidentStatus: Pending"
            var value = newValue?.Split(':').ElementAtOrDefault(1)?.Trim();
            return Enum.TryParse<IncidentStatusEnum>(value, out var status) ? status : null;
        }

        /// <summary>
        /// Example: Open and Resolved with isSecondary set give "Secondary workflow: Status changed
        /// from Open to Resolved". A null status prints as nothing.
        /// </summary>
        private string GetStatusChangeDescription(IncidentStatusEnum? oldStatus, IncidentStatusEnum? newStatus, bool isSecondary)
        {
            var context = isSecondary ? "Secondary workflow: " : "";
            return $"{context}Status changed from {oldStatus} to {newStatus}";
        }
        private string GetReassignmentDescription(ReassignmentPayload payload, IncidentAuditLog log,Guid parentId)
        {

            
            return $"Workflow changed from {payload.from} to {payload.to}";
        }

        /// <summary>
        /// Returns what follows the first " at: ", including any trailing reason text, so "closed
        /// at: T R" gives "T R". A reason without " at: " gives null, and when the marker appears
        /// more than once only the part up to the second one is returned.
        /// </summary>
        private string? ExtractClosureDate(string? reason)
        {
            // Extract date from closure reason if available
            if (string.IsNullOrEmpty(reason)) return null;

            //reason format: "incident closed at: 27-09-2025 02:48 pm reason for close"
            var parts = reason.Split(new[] { " at: " }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1] : null;
        }
        private string? ExtractBreachReason(string? reason)
        {
            return "Heading";
        }
        private string? ExtractImpactReason(string? reason)
        {
            return "Heading";
        }
        /// <summary>
        /// Returns the trimmed text after the first " Reason: ", matched case-sensitively, so
        /// "Closed Reason: duplicate" gives "duplicate". Text without the marker gives null.
        /// </summary>
        private string? ExtractClosureReason(string? reason)
        {
            if (string.IsNullOrEmpty(reason)) return null;
            var parts = reason.Split(new[] { " Reason: " }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1].Trim() : null;
        }
        /// <summary>
        /// Applies the same rule as ExtractClosureReason to investigation-closed logs.
        /// </summary>
        private string? ExtractInvestigationClosedReason(string? reason)
        {
            if (string.IsNullOrEmpty(reason)) return null;
            var parts = reason.Split(new[] { " Reason: " }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1].Trim() : null;
        }
        private string? ExtractReopenReason()
        {
            return "";
        }

        /// <summary>
        /// Renders the plain-text summary in this order: header, title and category, optional
        /// additional scopes and types, assignees, timeline, assignee and workflow changes, status
        /// changes and notes. Breach and impact assessment details are built separately as an HTML
        /// fragment and appended after all of the text. userReported and inverstigationStart are
        /// read without null checks, so both must be non-null.
        /// </summary>
        private string GenerateSummaryReport(Incident incident, AllReportsRootResponse report, IncidentHistoryEntryResponse userReported, IncidentHistoryEntryResponse inverstigationStart, List<IncidentHistoryEntryResponse> investigationNotes, IncidentHistoryEntryResponse resolution,
            List<IncidentHistoryEntryResponse> assigneeChanges, List<IncidentHistoryEntryResponse> statusChanges, CompanyResponse company, IncidentHistoryEntryResponse? reInvestigationRequired = null, IncidentHistoryEntryResponse? investigationClosed = null, List<IncidentHistoryEntryResponse>? breachAssesment = null, List<IncidentHistoryEntryResponse>? impactAssesment = null)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"INCIDENT SUMMARY - {incident.IncidentNumber}");
            // A row of 50 "=" characters under the heading.
            sb.AppendLine("=".PadRight(50, '='));
            sb.AppendLine();

            sb.AppendLine($"TITLE: {incident.Title}");
            // Category, type and subtype print blank when absent, since each is read with ?.
            sb.AppendLine($"REPORT CATEGORY: {report.ReportCategory?.CodeName}");
            sb.AppendLine($"TYPE: {report.ReportType?.CategoryName}");
            sb.AppendLine($"Subtype: {report.ReportSubType?.CategoryName}");

            // Additional scopes and types are listed oldest first by CreatedAt, each prefixed with
            // a check mark.
            var addScope = incident?.IncidentAdditionalScopes()
                .OrderBy(x => x.CreatedAt)
                .Select(x => "✅ " + x.AdditionalScope)
                .ToList() ?? new List<string>();

            var addType = incident?.IncidentAdditionalTypes()
                .OrderBy(x => x.CreatedAt)
                .Select(x => "✅ " + x.AdditionalIncidentType)
                .ToList() ?? new List<string>();

            // Each extra section, with blank lines around it, appears only when it has at least
            // one item.
            if (addScope.Any())
            {
                sb.AppendLine();
                sb.AppendLine("ADDITIONAL SCOPE(S) SELECTED:");
                sb.AppendLine(string.Join(Environment.NewLine, addScope));
                sb.AppendLine();

            }
            if (addType.Any())
            {
                sb.AppendLine();
                sb.AppendLine("ADDITIONAL INCIDENT TYPE(S):");
                sb.AppendLine(string.Join(Environment.NewLine, addType));
                sb.AppendLine();
            }
            sb.AppendLine();

            // Assignees
            sb.AppendLine("ASSIGNEES:");
            // The reporter and investigator lines always appear and are blank when the user is
            // absent.
            sb.AppendLine($"  Reported By: {incident.ReporterUser?.FirstName} {incident.ReporterUser?.LastName}");
            // The regional manager line is written only when one is set.
            if(incident.RegionalManagerUser != null)
            sb.AppendLine($"  Regional Manager By: {incident.RegionalManagerUser?.FirstName} {incident.RegionalManagerUser?.LastName}");
            sb.AppendLine($"  Investigator By: {incident.InvestigatorUser?.FirstName} {incident.InvestigatorUser?.LastName}");
            sb.AppendLine();

            // sl collects the HTML assessment fragment and stays empty when neither assessment
            // list has entries.
            var sl = "";
            if (breachAssesment != null&& breachAssesment.Any())
            {
                foreach (var bList in breachAssesment)
                {

                    // FromValue is compared exactly with the lowercased enum names, so it must be
                    // all lowercase to match, and anything else shows "-". Example:
                    // "significant_reportable" maps to SignificantBreachReportable, while "Minor"
                    // with a capital shows "-".
                    if (!string.IsNullOrEmpty(bList.FromValue))
                    {

                        string breachString = "";

                        if (bList.FromValue == BreachAssessmentEnum.NotApplicable.ToString().ToLower())
                        {
                            breachString = StatusIncident.NotApplicable.ToString();
                        }
                        else if (bList.FromValue == BreachAssessmentEnum.Minor.ToString().ToLower())
                        {
                            breachString = StatusIncident.Minor.ToString();
                        }
                        else if (bList.FromValue == BreachAssessmentEnum.Material.ToString().ToLower())
                        {
                            breachString = StatusIncident.Material.ToString();
                        }
                        else if (bList.FromValue == BreachAssessmentEnum.Significant_Reportable.ToString().ToLower())
                        {
                            breachString = StatusIncident.SignificantBreachReportable.ToString();
                        }
                        else if (bList.FromValue == BreachAssessmentEnum.Eligible.ToString().ToLower())
                        {
                            breachString = StatusIncident.EligibleDataBreachObligations.ToString();
                        }
                        else if (bList.FromValue == BreachAssessmentEnum.NotEligible.ToString().ToLower())
                        {
                            breachString = StatusIncident.NotEligibleDataBreachObligations.ToString();
                        }
                        else
                        {
                            breachString = "-";
                        }

                        sl += "<br><b><u> BreachAssessment </u></b><br>";
                        sl += "<br>Status : " + breachString;


                    }

                    // ToValue is HTML-encoded so its text shows literally inside the fragment. The
                    // status words are enum names and are added without encoding.
                    if (!string.IsNullOrEmpty(bList.ToValue))
                    {
                        sl += "<br><b><u> Heading : </u></b><br>";
                        sl += System.Net.WebUtility.HtmlEncode(bList.ToValue) + "<br>";
                    }

                }


            }

            // Impact entries use the same lowercase-name mapping as breach entries, checked
            // against ImpactAssessmentEnum.
            if (impactAssesment != null && impactAssesment.Any())
            {

                foreach (var iList in impactAssesment)
                {
                    if (!string.IsNullOrEmpty(iList.FromValue))
                    {

                        string impactString = "";

                        if (iList.FromValue == ImpactAssessmentEnum.NotApplicable.ToString().ToLower())
                        {
                            impactString = StatusIncident.NotApplicable.ToString();
                        }
                        else if (iList.FromValue == ImpactAssessmentEnum.Minor.ToString().ToLower())
                        {
                            impactString = StatusIncident.Minor.ToString();
                        }
                        else if (iList.FromValue == ImpactAssessmentEnum.Material.ToString().ToLower())
                        {
                            impactString = StatusIncident.Material.ToString();
                        }
                        else if (iList.FromValue == ImpactAssessmentEnum.Significant_Reportable.ToString().ToLower())
                        {
                            impactString = StatusIncident.SignificantBreachReportable.ToString();
                        }
                        else if (iList.FromValue == ImpactAssessmentEnum.Eligible.ToString().ToLower())
                        {
                            impactString = StatusIncident.EligibleDataBreachObligations.ToString();
                        }
                        else if (iList.FromValue == ImpactAssessmentEnum.NotEligible.ToString().ToLower())
                        {
                            impactString = StatusIncident.NotEligibleDataBreachObligations.ToString();
                        }
                        else
                        {
                            impactString = "-";
                        }

                        sl += "<br><b><u> ImpactAssessment </u></b><br>";
                        sl += "<br>Status : " + impactString;

                    }
                    if (!string.IsNullOrEmpty(iList.ToValue))
                    {
                        sl += "<br><b><u> Heading : </u></b><br>";
                        sl += System.Net.WebUtility.HtmlEncode(iList.ToValue) + "<br>";
                    }
                }
            }


            // Timeline
            sb.AppendLine("Timeline:");
            // Each timeline line reads "date at time by name in role", taken from the entry's
            // formatted fields.
            sb.AppendLine($"  Reported: {userReported.FormattedDate}" +
                $" at {userReported.FormattedTime}" +
                $" by {userReported.UserName} in {userReported.UserRole}");
            sb.AppendLine($"  Investigation Started: {inverstigationStart.FormattedDate}" +
                $" at {inverstigationStart.FormattedTime}" +
                $" by {inverstigationStart.UserName} in {inverstigationStart.UserRole}");
            sb.AppendLine($"  Current Status: {incident.Status}");
            // The re-investigation and investigation-closed lines appear only when those entries
            // were built.
            if (reInvestigationRequired != null)
            {
                sb.AppendLine($"  Reinvestigation Approved: {reInvestigationRequired.FormattedDate}" +
                $" at {reInvestigationRequired.FormattedTime}" +
                $" by {reInvestigationRequired.UserName} in {reInvestigationRequired.UserRole}");
            }
            if (investigationClosed != null)
            {
                sb.AppendLine($"  Investigation Closed: {investigationClosed.FormattedDate}" +
                $" at {investigationClosed.FormattedTime}" +
                $" by {investigationClosed.UserName} in {investigationClosed.UserRole}");
            }

            // The Closed line formats ClosedAt directly, with a fixed date pattern and the
            // company's time format and without a zone conversion, so company must be non-null
            // here.
            if (incident.ClosedAt.HasValue)
            {
                sb.AppendLine($"  Closed: {incident.ClosedAt.Value.Date.ToString("MMM dd, yyyy")}" +
                $" at {incident.ClosedAt.Value.ToString(company.TimeFormat)}" +
                $" by {incident.ClosedByUser?.FirstName} {incident.ClosedByUser?.LastName} in {incident.ClosedByUser?.Role}");
            }

            sb.AppendLine();

            // Changes whose from-user has the role text "RegionalRiskManager" go under WORKFLOW
            // CHANGES, and all others go under ASSIGNEE CHANGES. Both headings are written
            // whenever there is any change, even if one of them has nothing under it.
            if (assigneeChanges?.Any() == true)
            {
                var inc = new List<string>();
                var secondaryInvestigator = new List<string>();
                foreach (var item in assigneeChanges)
                {
                    if (item.FromUser?.Role == UserRoleEnum.RegionalRiskManager.ToString())
                    {
                        inc.Add($" - From : {item.FromUser?.FirstName + " " + item.FromUser?.LastName} Role:({item.FromUser?.Role})-" +
                            $" To: {item.ToUser?.FirstName + " " + item.ToUser?.LastName} Role:({item.ToUser?.Role}) at:({item.FormattedTimestamp})");
                    }
                    else
                    {
                        secondaryInvestigator.Add($" - From : {item.FromUser?.FirstName + " " + item.FromUser?.LastName} Role:({item.FromUser?.Role})-" +
                         $" To: {item.ToUser?.FirstName + " " + item.ToUser?.LastName} Role:({item.ToUser?.Role}) at:({item.FormattedTimestamp})");
                    }
                }
                sb.AppendLine("ASSIGNEE CHANGES:");
                sb.AppendLine($"{string.Join(Environment.NewLine, secondaryInvestigator)}");
              
                sb.AppendLine("WORKFLOW CHANGES:");
                sb.AppendLine($"{string.Join(Environment.NewLine, inc)}");
                sb.AppendLine();
            }
            else
            {
                sb.AppendLine("NO ASSIGNEE CHANGES");
            }

            if (statusChanges?.Any() == true)
            {
                List<string> lis = new List<string>();
                foreach (var item in statusChanges)
                {
                    // Each ToValue is parsed back with Enum.Parse, so every StatusChanged entry
                    // must carry a valid status name. A null or unknown ToValue throws and the
                    // whole summary fails.
                    var status= ((IncidentStatusEnum)Enum.Parse(typeof(IncidentStatusEnum), item.ToValue!.ToString()));

                    lis.Add($"{status} on {item.FormattedDate} at {item.FormattedTime} by {item.UserName} Role:({item.UserRole})");
                }
                sb.AppendLine("STATUS CHANGES:");
                sb.AppendLine($"{string.Join(Environment.NewLine, lis)}");
                sb.AppendLine();
            }
            else
            {
                sb.AppendLine("NO STATUS CHANGES");
            }

            // Each note prints a header line and then its description, which already holds the
            // author and the tag-free content.
            if (investigationNotes?.Any() == true)
            {
                sb.AppendLine("INVESTIGATION NOTES:");
                foreach (var i in investigationNotes)
                {
                    sb.AppendLine($"{i.FormattedDate} at {i.FormattedTime} by {i.UserName} Role:({i.UserRole})");
                    sb.AppendLine($"{i.Description}");
                    sb.AppendLine();
                }
                sb.AppendLine();
            }
            else
            {
                sb.AppendLine("NO INVESTICATION NOTES");
            }

            // The text comes first and the HTML fragment is appended after it with no separator.
            return sb.ToString() + sl;
        }

        /// <summary>
        /// Takes the latest non-deleted score by CreatedAt. The cast to decimal? makes
        /// FirstOrDefault return null rather than zero when no score exists. This query runs
        /// synchronously.
        /// </summary>
        private decimal? GetLocationRiskScore(Guid? locationId)
        {
            if (locationId == null) return null;

            return _context.LocationRiskScores
                .Where(r => r.LocationId == locationId && !r.IsDeleted)
                .OrderByDescending(r => r.CreatedAt)
                .Select(r => (decimal?)r.NewScore)
                .FirstOrDefault();
        }

        /// <summary>
        /// Looks up the logo files by name in five candidate image folders: under the base
        /// directory and its two parents, under the app context base and under the working
        /// directory.
        /// </summary>
        private Dictionary<string, string> LogoPaths()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var dirs = new[]
            {
                Path.Combine(baseDir, "images"),
                Path.Combine(baseDir, "..", "images"),
                Path.Combine(baseDir, "..", "..", "images"),
                Path.Combine(AppContext.BaseDirectory, "images"),
                Path.Combine(Directory.GetCurrentDirectory(), "images")
            };

            // Returns the first candidate path that exists on disk, checking folders in the listed
            // order, or null when none does.
            string? Find(string name) => dirs
                .Select(d => Path.Combine(d, name))
                .FirstOrDefault(File.Exists);

            // A file that is not found maps to an empty string, so every key is present and
            // callers get an empty path rather than a missing key.
            return new Dictionary<string, string>
            {
                ["gq"] = Find("gq image.png") ?? "",
                ["gt"] = Find("GT image.png") ?? "",
          
                ["potBelly"] = Find("pot-belly-logo.png") ?? "",
                ["zzq"] = Find("ZZQ.png") ?? ""
            };
        }

        /// <summary>
        /// Returns the current time in the zone picked by GetLocationTimezone. If that id cannot be
        /// resolved on this system, the exception is caught and UTC now is returned.
        /// </summary>
        private DateTime GetCurrentTimeInLocationTimezone(string? country, string? state)
        {
            var timezone = GetLocationTimezone(country, state);
            var utcNow = DateTime.UtcNow;
            try
            {
                var convertedTime = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                return TimeZoneInfo.ConvertTimeFromUtc(utcNow, convertedTime);
            }
            catch
            {
                return utcNow;
            }
        }

        /// <summary>
        /// Picks a zone id from the country and state by case-insensitive substring rules, and the
        /// first matching rule wins. Example: "AU" with "NSW" gives "Australia/NSW", and "New
        /// Zealand" gives "Pacific/Auckland".
        /// </summary>
        private string GetLocationTimezone(string? country, string? state)
        {
            var c = (country ?? string.Empty).Trim().ToLowerInvariant();
            var s = (state ?? string.Empty).Trim().ToLowerInvariant();
            // Any country containing "aus", or exactly "au", counts as Australia.
            var isAU = c.Contains("australia") || c == "au" || c.Contains("aus");
            if (isAU)
            {
                if (s.Contains("vic") || s.Contains("victoria") || (s.Contains("melbourne")))
                    return "Australia/Victoria";
                if (s.Contains("nsw") || s.Contains("new south wales") || s.Contains("sydney"))
                    return "Australia/NSW";
                if (s.Contains("queensland") || s == "qld" || s.Contains("brisbane"))
                    return "Australia/Queensland";
                if (s.Contains("sa") || s.Contains("south australia") || s.Contains("adelaide"))
                    return "Australia/South";
                if (s.Contains("tasmania") || s == "tas" || s.Contains("hobart"))
                    return "Australia/Tasmania";
                if (s.Contains("wa") || s.Contains("western australia") || s.Contains("perth"))
                    return "Australia/West";
                // An Australian location with no recognised state, an empty state for example,
                // falls back to "Australia/ACT".
                return "Australia/ACT";
            }

            var c2 = (country ?? string.Empty).Trim().ToLowerInvariant();
            if (c2.Contains("new zealand") || c2 == "nz")
                return "Pacific/Auckland";
            if (c2.Contains("united kingdom") || c2 == "uk" || c2.Contains("great britain"))
                return "Europe/London";

            // Any other country, including none, gives "UTC".
            return "UTC";
        }

        /// <summary>
        /// Converts a UTC time into the user's zone and formats it three ways. An unknown or
        /// invalid zone id falls back to UTC instead of failing.
        /// </summary>
        private (string FormattedTimestamp, string FormattedDate, string FormattedTime) FormatHistoryDate(DateTime utcTimestamp,
      string userTimeZone, string userDateFormat, string userTimeFormat)
        {
            // Resolve time zone id
            TimeZoneInfo tzInfo;
            try
            {
                tzInfo = TimeZoneInfo.FindSystemTimeZoneById(userTimeZone);
            }
            catch
            {
                tzInfo = TimeZoneInfo.Utc;
            }

            // Build DateTime from UTC instant
            var naive = DateTime.SpecifyKind(utcTimestamp, DateTimeKind.Unspecified);
            var offset = tzInfo.GetUtcOffset(utcTimestamp);
            var utcInstant = naive;
            // The Kind is set to Unspecified first because ConvertTimeFromUtc rejects a Local kind
            // and treats Unspecified as UTC, so the stored value is always read as a UTC instant.
            var localInTz = TimeZoneInfo.ConvertTimeFromUtc(utcInstant, tzInfo);

            // Sanitize tokens
            string sanitizedDateFormat = (userDateFormat ?? "yyyy-MM-dd").Replace("mm", "MM").Replace("dd", "dd");
            // Null formats default to "yyyy-MM-dd" for dates and "HH:mm" for times.
            string rawTimeFormat = (userTimeFormat ?? "HH:mm");
            string sanitizedTimeFormat = rawTimeFormat.Replace("HH", "HH").Replace("hh", "hh").Replace("mm", "mm");

            // Handle 12/24-hour preference
            bool prefers12h = rawTimeFormat.IndexOf("h", StringComparison.OrdinalIgnoreCase) >= 0;
            // Any letter h in either case counts as a 12-hour preference, and " tt" is appended
            // when no tt is present. Example: "hh:mm" becomes "hh:mm tt", so 14:30 shows as "02:30
            // PM" in an English culture.
            if (prefers12h && !sanitizedTimeFormat.Contains("tt"))
                sanitizedTimeFormat = sanitizedTimeFormat.Replace("hh", "hh").Replace("h", "h") + " tt";
            // A time format with no h at all has any tt removed and is then trimmed.
            if (!prefers12h)
                sanitizedTimeFormat = sanitizedTimeFormat.Replace("tt", "").Trim();

            // The date format had each "mm" turned into "MM" above, because mm means minutes in
            // .NET patterns. Example: "dd/mm/yyyy" becomes "dd/MM/yyyy".
            string formattedDate = localInTz.ToString(sanitizedDateFormat);
            string formattedTime = localInTz.ToString(sanitizedTimeFormat);
            // The timestamp joins the date and time with " at ", so date text D and time text T
            // give "D at T".
            string formattedTimestamp = $"{formattedDate} at {formattedTime}";

            return new(formattedTimestamp, formattedDate, formattedTime);
        }



        /// <summary>
        /// Maps a status to its label, and statuses not listed here, as well as null, give
        /// "Unknown". Example: UnderReview gives "Under Review".
        /// </summary>
        private string GetStatusDisplayName(IncidentStatusEnum? status)
        {
            return status switch
            {
                IncidentStatusEnum.Open => "Open",
                IncidentStatusEnum.Assigned => "Assigned",
                IncidentStatusEnum.Investigating => "Investigating",
                IncidentStatusEnum.UnderReview => "Under Review",
                IncidentStatusEnum.Resolved => "Resolved",
                IncidentStatusEnum.Closed => "Closed",
                IncidentStatusEnum.Reopened => "Reopened",
                IncidentStatusEnum.RegionalRiskManager => "Regional Risk Manager",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Removes each &lt;...&gt; tag with a non-greedy match, so "&lt;p&gt;Hi
        /// &lt;b&gt;there&lt;/b&gt;&lt;/p&gt;" gives "Hi there". Entities such as &amp;amp; stay as
        /// they are, and because . does not match a newline, a tag broken across lines stays in.
        /// </summary>
        private string StripHtmlTags(string? content)
        {
            if (string.IsNullOrEmpty(content))
                return string.Empty;

            // Simple HTML tag removal (you might want to use a proper HTML parser)
            return System.Text.RegularExpressions.Regex.Replace(content, "<.*?>", string.Empty);
        }

        /// <summary>
        /// Measures the age against DateTime.UtcNow, so the timestamp is taken as UTC.
        /// </summary>
        private string FormatRelativeTime(DateTime timestamp)
        {
            var timeDiff = DateTime.UtcNow - timestamp;

            // The largest unit of at least one wins, truncated to whole units. 90 minutes gives "1
            // hour ago", 47 hours gives "1 day ago" and 50 seconds gives "Just now". A future
            // timestamp gives a negative span and also "Just now".
            if (timeDiff.TotalDays >= 1)
                return $"{(int)timeDiff.TotalDays} day{((int)timeDiff.TotalDays > 1 ? "s" : "")} ago";
            if (timeDiff.TotalHours >= 1)
                return $"{(int)timeDiff.TotalHours} hour{((int)timeDiff.TotalHours > 1 ? "s" : "")} ago";
            if (timeDiff.TotalMinutes >= 1)
                return $"{(int)timeDiff.TotalMinutes} minute{((int)timeDiff.TotalMinutes > 1 ? "s" : "")} ago";

            return "Just now";
        }

        /// <summary>
        /// JSON parsing is tried only when both values are non-blank. From is taken from the old
        /// value first and then the new, and to from the new value first and then the old. Example:
        /// old {"from":"x"} and new {"to":"y"} give ("x", "y").
        /// </summary>
        private  (string from, string to) ParseReassignmentPayload(string? oldValue, string? newValue)
        {
            // Prefer explicit JSON payload written by backend: {"from":"a@b","to":"c@d"}
            // Fallback: "from@x to@y" pattern if present.
            if (!string.IsNullOrWhiteSpace(oldValue) && !string.IsNullOrWhiteSpace(newValue))
            {
                try
                {
                    var structuredOld = System.Text.Json.JsonSerializer.Deserialize<ReassignmentPayload>(oldValue);
                    var structuredNew = System.Text.Json.JsonSerializer.Deserialize<ReassignmentPayload>(newValue);
                    var from = structuredOld?.from ?? structuredNew?.from ?? string.Empty;
                    var to = structuredNew?.to ?? structuredOld?.to ?? string.Empty;
                    // A pair that parses but carries neither from nor to falls through, and the
                    // raw strings are returned.
                    if (!string.IsNullOrWhiteSpace(from) || !string.IsNullOrWhiteSpace(to))
                        return (from, to);
                }
                catch
                {
                    // non-fatal; fall back to heuristics
                }

                // Heuristic fallback for legacy strings that embedded emails
                if (oldValue?.Contains("@") == true && newValue?.Contains("@") == true)
                {
                    // If values themselves are emails, use them directly
                    if (oldValue.Contains("@") && newValue.Contains("@")) return (oldValue, newValue);
                }
            }
            // Blank input, or input that is not JSON, comes back as the raw strings with null
            // turned into an empty string. Example: old "x" and new "y" give ("x", "y").
            return (oldValue ?? string.Empty, newValue ?? string.Empty);
        }

        /// <summary>
        /// Takes the text between the first " from " and the next " to ". Example: "Primary
        /// assignment changed from A to B by C" gives "A". Without " from ", or when " to " is
        /// absent or comes straight after it, the result is an empty string. The split on " from "
        /// is case-sensitive, while the " to " search ignores case.
        /// </summary>
        private string ExtractFromValueFromNote(string? note)
        {
            if (string.IsNullOrEmpty(note)) return string.Empty;
            // Expected format: "Primary assignment changed from X to Y by ..." (legacy) or now payload handled separately
            var parts = note.Split(new[] { " from " }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                var afterFrom = parts[1];
                var toIndex = afterFrom.IndexOf(" to ", StringComparison.OrdinalIgnoreCase);
                if (toIndex > 0)
                {
                    return afterFrom.Substring(0, toIndex).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the text after the first " to ", cut at the next " by " when there is one. The
        /// example above gives "B", and "moved to B" gives "B".
        /// </summary>
        private string ExtractToValueFromNote(string? note)
        {
            if (string.IsNullOrEmpty(note)) return string.Empty;
            var parts = note.Split(new[] { " to " }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                var afterTo = parts[1];
                var byIndex = afterTo.IndexOf(" by ", StringComparison.OrdinalIgnoreCase);
                return (byIndex > 0 ? afterTo.Substring(0, byIndex) : afterTo).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the trimmed text after the first " by ", or "System" when the note is empty or
        /// has no " by ". The example above gives "C", and with several markers only the part
        /// between the first and second is returned.
        /// </summary>
        private string ExtractByUserFromNote(string? note)
        {
            if (string.IsNullOrEmpty(note)) return "System";
            var parts = note.Split(new[] { " by " }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1].Trim() : "System";
        }
        /// <summary>
        /// Assembles the report response: the display entries, the resolution, the location risk
        /// score and the text summary. The entries list is filled in this order with no final sort:
        /// closure, status changes, reassignments, notes, resolution. The re-investigation,
        /// investigation-closed, breach, impact, reported and start entries are not added to that
        /// list and are passed to the summary instead.
        /// </summary>
        public async Task<IncidentHistoryReportResponse> GetIncidentHistoryReport(IncidentHistory entry)
        {
            IncidentHistoryReportResponse response = new IncidentHistoryReportResponse();

            // The company may be null, and GenerateSummaryReport reads its TimeFormat when the
            // incident has a ClosedAt value.
            var company = await _context.Companies.AsNoTracking().FirstOrDefaultAsync(x => x.Id == entry.Incident.CompanyId);

            // The timezone and formats come from the location access policy for the parent, not
            // from the caller as in GetAllHistory.
            var (userTimezone, userDateFormat, userTimeFormat) = await _locationAccessPolicy.ResolveTimeSettingsAsync(entry.Parent.Id, CancellationToken.None);

            // This copy of the bundle's logs is what every builder below reads, so the bundle's
            // audit log collection must not be null here.
            var auditLogs = entry.IncidentAuditLog.ToList();

            var report = await GetRootReport(entry.Incident.ReportType, entry.Incident.InvestigationReportId);

            IncidentHistoryEntryResponse? reInvestigationRequired = null;
            var invCloseLogs = auditLogs
                .Where(log => log.Action == IncidentActionEnum.InvestigationMarkedAsClosed).ToList();

            var reInvestigateLogs = auditLogs.Where(log => log.Action == IncidentActionEnum.InvestigationApproved).ToList();

            // Only the latest InvestigationApproved log is examined, and earlier approvals are
            // ignored.
            if (reInvestigateLogs.Count() > 0)
            {
                var finalApprovedRow = reInvestigateLogs.OrderBy(a => a.Timestamp).Last();

                var newValue = finalApprovedRow?.NewValue;

                var oldValue = finalApprovedRow?.OldValue;

                // Both values must be present. Each is deserialised as JSON into
                // StatusReInvestigateDto, and text that is not JSON throws JsonException out of
                // this method.
                if (!string.IsNullOrEmpty(newValue) && !string.IsNullOrEmpty(oldValue))
                {
                    StatusReInvestigateDto newValueDto = JsonSerializer.Deserialize<StatusReInvestigateDto>(newValue)!;
                    StatusReInvestigateDto oldValueDto = JsonSerializer.Deserialize<StatusReInvestigateDto>(oldValue)!;

                    // The approval counts as a re-investigation only when its status moved from
                    // ReInvestigate to Open, compared by enum name. Any other approval leaves
                    // reInvestigationRequired null, and the summary then omits the line.
                    if (newValueDto.IncidentStatus == IncidentStatusEnum.Open.ToString()
                    && oldValueDto.IncidentStatus == IncidentStatusEnum.ReInvestigate.ToString())
                    {
                        // The text between " from " and " to " in the log's Reason is what fills
                        // this entry's UserRole.
                        var extract = ExtractFromValueFromNote(finalApprovedRow?.Reason);
                        reInvestigationRequired = new IncidentHistoryEntryResponse
                        {
                            Id = finalApprovedRow.Id,
                            EntryType = IncidentHistoryEntryTypeEnum.StatusChanged,
                            Description = "Incident re-investigation",
                            FromValue = IncidentStatusEnum.ReInvestigate.ToString(),
                            ToValue = IncidentStatusEnum.Open.ToString(),
                            UserName = $"{finalApprovedRow.User?.FirstName} {finalApprovedRow.User?.LastName}".Trim(),
                            UserRole = extract,
                            Timestamp = finalApprovedRow.Timestamp,
                            FormattedTimestamp = FormatHistoryDate(finalApprovedRow.Timestamp, userTimezone, userDateFormat, userTimeFormat).FormattedTimestamp,
                            FormattedDate = FormatHistoryDate(finalApprovedRow.Timestamp, userTimezone, userDateFormat, userTimeFormat).FormattedDate,
                            FormattedTime = FormatHistoryDate(finalApprovedRow.Timestamp, userTimezone, userDateFormat, userTimeFormat).FormattedTime,
                            Status = IncidentStatusEnum.Open,
                            StatusDisplayName = this.GetStatusDisplayName(IncidentStatusEnum.Open),
                            InvestigatorNoteType = InvestigatorNoteTypeEnum.UserAdded
                        };
                    }

                }
            }

            IncidentHistoryEntryResponse? investigationClosed = null;
            if (invCloseLogs.Count > 0)
            {
                // Last after an ascending sort picks the most recent close log.
                var investigationClosedFirst = invCloseLogs.OrderBy(x => x.Timestamp).Last();

                if (investigationClosedFirst != null)
                {
                    // The name and role come from the incident's current investigator, not from
                    // the user on the close log. With no investigator, both are empty strings.
                    var userRole = entry.Incident.InvestigatorUser != null ? GetUserRoleAsync(entry.Incident.InvestigatorUser.Id, entry.Incident.CompanyId).Result : "";
                    var userName = $"{entry.Incident.InvestigatorUser?.FirstName} {entry.Incident.InvestigatorUser?.LastName}".Trim();
                    var description = "Incident status changed to Investigation Closed";
                    var formattedDates = FormatHistoryDate(investigationClosedFirst.Timestamp, userTimezone, userDateFormat, userTimeFormat);
                    // FromValue is borrowed from the status change whose Timestamp exactly equals
                    // the close log's, and no exact match leaves it empty. ToValue holds the
                    // formatted close time rather than a status.
                    var statusChange = GetStatusChanges(auditLogs, userTimezone, userDateFormat, userTimeFormat).FirstOrDefault(x => x.Timestamp == investigationClosedFirst.Timestamp);

                    investigationClosed = new IncidentHistoryEntryResponse
                        {
                            Id = investigationClosedFirst.Id,
                            EntryType = IncidentHistoryEntryTypeEnum.StatusChanged,
                            Description = description,
                            FromValue = statusChange?.FromValue ?? "",
                            ToValue = formattedDates.FormattedTimestamp ?? "",
                            UserName = userName,
                            UserRole = userRole,
                            Timestamp = investigationClosedFirst.Timestamp,
                            FormattedTimestamp = formattedDates.FormattedTimestamp,
                            FormattedDate = formattedDates.FormattedDate,
                            FormattedTime = formattedDates.FormattedTime,
                            Status = IncidentStatusEnum.InvestigationClosed,
                            StatusDisplayName = GetStatusDisplayName(IncidentStatusEnum.InvestigationClosed),

                            InvestigatorNoteType = InvestigatorNoteTypeEnum.UserAdded,

                        };
                }
            }

            // A closure entry is added only when the incident is Closed and its ClosedReason
            // contains " at: ". ClosedByUser and ClosedAt must then be set, because both are
            // dereferenced.
            if (entry.Incident.Status == IncidentStatusEnum.Closed)
            {
                var closureDate = ExtractClosureDate(entry.Incident.ClosedReason!);
                if (closureDate != null)
                {
                    string cName = $"{entry.Incident.ClosedByUser?.FirstName + " " + entry.Incident.ClosedByUser?.LastName}";
                    DateTime? sReportedAt = null;

                    // FormattedTimestamp is converted to the user's zone. FormattedDate and
                    // FormattedTime format the stored ClosedAt directly with the user's patterns,
                    // and ReportedAtFormatted uses the fixed "MMM dd, yyyy" and "HH:mm" patterns.
                    var closureEntry = new IncidentHistoryEntryResponse
                    {
                        Id = Guid.NewGuid(),
                        EntryType = IncidentHistoryEntryTypeEnum.Closed,
                        Description = "Incident closed at  " + closureDate,
                        FromValue = entry.Incident.ClosedReason,
                        ToValue = entry.Incident.ClosedByUser.Id.ToString(),
                        UserName = cName,
                        UserRole = entry.Incident.ClosedByUser.Role.ToString(),
                        Timestamp = entry.Incident.ClosedAt!.Value,
                        FormattedTimestamp = FormatHistoryDate(entry.Incident.ClosedAt!.Value, userTimezone, userDateFormat, userTimeFormat!).FormattedTimestamp,
                        FormattedDate = entry.Incident.ClosedAt!.Value.Date.ToString(userDateFormat),
                        FormattedTime = entry.Incident.ClosedAt!.Value.ToString(userTimeFormat),
                        ReportedAt = sReportedAt,
                        ReportedAtFormatted = entry.Incident.ClosedAt.Value.Date.ToString("MMM dd, yyyy") +
                                             " at " + entry.Incident.ClosedAt.Value.ToString(("HH:mm")),
                        InvestigatorNoteType = InvestigatorNoteTypeEnum.UserAdded,
                        Status = IncidentStatusEnum.Closed,
                        StatusDisplayName = this.GetStatusDisplayName(IncidentStatusEnum.Closed),
                    };
                    // Added first, so when present the closure entry heads the unsorted list.
                    response.IncidentHistoryEntryResponse.Add(closureEntry);
                }
            }

            // Breach and impact entries are not added to the response list. GenerateSummaryReport
            // turns them into the HTML assessment sections.
            var breachAssessment = CreateSpecificActionEntry(
                        auditLogs,
                        IncidentActionEnum.BreachAssessmentStatusUpdated,
                        userTimezone, userDateFormat, userTimeFormat,
                        p => $"Breach Assesment completed - {ExtractBreachReason(p)}",
                        p => ExtractBreachReason(p));

            var impactAssessment = CreateSpecificActionEntry(auditLogs, IncidentActionEnum.ImpactAssessmentStatusUpdated, userTimezone, userDateFormat, userTimeFormat,
                      p => $"Impact Assessment completed - {ExtractImpactReason(p)}",
                                 p => ExtractImpactReason(p));
            // 0. Investigation Started - Based on investigator assignment
            var investigationStart = await CreateInvestigationStartEntry(entry.Incident, auditLogs, entry.Parent.Id, userTimezone, userDateFormat, userTimeFormat);

            // 2. Status Changes
            var statusChanges = GetStatusChanges(auditLogs, userTimezone, userDateFormat, userTimeFormat);
            // The summary later selects these entries back out of the response list by their
            // StatusChanged type.
            response.IncidentHistoryEntryResponse.AddRange(statusChanges);

            //3. Reassignments
            var assigneeChanges = await GetReassignments(auditLogs, userTimezone, userDateFormat, userTimeFormat, entry.Parent.Id);
            // Reassignments logged before the incident's ReportedAt are dropped. If ReportedAt is
            // null, the lifted comparison is false for every entry and all reassignments are
            // dropped.
            assigneeChanges = assigneeChanges.Where(x => x.Timestamp >= entry.Incident.ReportedAt).ToList();
            response.IncidentHistoryEntryResponse.AddRange(assigneeChanges);

            // 4. Investigation Notes
            var investigationNotes = GetInvestigationNotes(entry.InvestigationNotes, entry.Users, userTimezone, userDateFormat, userTimeFormat);
            response.IncidentHistoryEntryResponse.AddRange(investigationNotes);

            // 5. Resolution
            IncidentHistoryEntryResponse? resolution = null;
            if (entry.Resolution != null)
            {
                resolution = await GetResolution(auditLogs, entry.Resolution, entry.Users, userTimezone, userDateFormat, userTimeFormat);
                if (resolution != null)
                    response.IncidentHistoryEntryResponse.Add(resolution);
            }

            List<IncidentHistoryEntryResponse> userReported = new List<IncidentHistoryEntryResponse>();
            // The reported entry is passed to the summary and is not added to the response list.
            var reportStart = await GetRootReportCreation(
              entry.Incident.ReportType,
              entry.Incident,
              report,
              userTimezone,
              userDateFormat,
              userTimeFormat);
            if (reportStart != null) userReported.Add(reportStart);

            List<IncidentHistoryEntryResponse> investigationClosedList = new List<IncidentHistoryEntryResponse>();
            if (invCloseLogs.Count > 0)
            {
                var investigationClosed1 = CreateSpecificActionEntry(
                    auditLogs,
                    IncidentActionEnum.InvestigationMarkedAsClosed,
                    userTimezone, userDateFormat, userTimeFormat,
                    p => $"Incident closed - {ExtractInvestigationClosedReason(p) ?? "No closure reason specified"}",
                    p => ExtractInvestigationClosedReason(p));
                investigationClosedList.AddRange(investigationClosed1);
            }

            IncidentHistoryEntryResponse? closure = null;
            if (entry.Incident.Status == IncidentStatusEnum.Closed)
            {
                var closures = CreateSpecificActionEntry(
                    auditLogs,
                    IncidentActionEnum.IncidentClosed,
                    userTimezone, userDateFormat, userTimeFormat,
                    p => $"Incident closed - {ExtractClosureReason(p) ?? "No closure reason specified"}",
                    p => ExtractClosureReason(p));

                if (closures != null && closures.Any())
                    closure = closures.OrderBy(x => x.Timestamp).Last();
            }

            if (resolution != null)
            {
                response.Resolution = resolution;
            }

            // LastEditedAtFormatted is formatted again from LastEditedAt, and is set to an empty
            // string when there is no LastEditedAt.
            response.Resolution.LastEditedAtFormatted = response.Resolution.LastEditedAt != null
                ? FormatHistoryDate((DateTime)response.Resolution.LastEditedAt, userTimezone, userDateFormat, userTimeFormat).FormattedTimestamp
                : "";

            // This is the latest risk score of the incident's location, or null when there is no
            // location or no score.
            response.LocationRiskScore = GetLocationRiskScore(entry.Incident.LocationId);
            // The summary gets the AssigneeChanged and StatusChanged entries taken back out of the
            // response list, so it lists the date-filtered reassignments and the parsed status
            // changes.
            response.SummaryReport = GenerateSummaryReport(entry.Incident, report, userReported.FirstOrDefault(), investigationStart, investigationNotes, response.Resolution, response.IncidentHistoryEntryResponse.Where(x => x.EntryType == IncidentHistoryEntryTypeEnum.AssigneeChanged).ToList(),
                  response.IncidentHistoryEntryResponse.Where(x => x.EntryType == IncidentHistoryEntryTypeEnum.StatusChanged).ToList(), company, reInvestigationRequired, investigationClosed, breachAssessment, impactAssessment);
            return response;
        }
        /// <summary>
        /// Reads the start data from the database instead of from a supplied log list, and returns
        /// null when no user can be found. The entry's Id is a new Guid on every call.
        /// </summary>
        public async Task<IncidentHistoryEntryResponse> GetInvestigationStart(Incident incident, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var (user, userRole, timestamp) = await GetInvestigationStartData(incident.Id, incident.CompanyId);

            if (user != null)
            {
                var userNameStart = $"{user?.FirstName} {user?.LastName}".Trim();
                var formattedDatesStart = FormatHistoryDate(timestamp, userTimezone, userDateFormat, userTimeFormat);
                var investigationStart = new IncidentHistoryEntryResponse
                {
                    Id = Guid.NewGuid(),
                    EntryType = IncidentHistoryEntryTypeEnum.InvestigationStarted,
                    Description = $"Investigation started by {userNameStart}",
                    UserName = userNameStart,
                    UserRole = userRole,
                    Timestamp = timestamp,
                    FormattedTimestamp = formattedDatesStart.FormattedTimestamp,
                    FormattedDate = formattedDatesStart.FormattedDate,
                    FormattedTime = formattedDatesStart.FormattedTime,
                    Status = IncidentStatusEnum.Investigating,
                    StatusDisplayName = "Investigating",
                    InvestigationStartedAt = timestamp,
                    InvestigationStartedAtFormatted = formattedDatesStart.FormattedTimestamp
                };
                return investigationStart;
            }
            return null;
        }
        /// <summary>
        /// Returns the entry from BuildRootReportCreationAsync unchanged, or null when none can be
        /// built.
        /// </summary>
        public async Task<IncidentHistoryEntryResponse> GetRootReportCreation(ReportType reportType, Incident incident, AllReportsRootResponse report, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            IncidentHistoryEntryResponse? reported = null;
            var reportStart = await BuildRootReportCreationAsync(
                reportType,
                incident,
                report,
                userTimezone,
                userDateFormat,
                userTimeFormat);
            if (reportStart != null)
            {
                reported = reportStart;
            }
            return reported;
        }
        /// <summary>
        /// Marks an incident Resolved and records a StatusUpdated audit log and a notification in
        /// one transaction.
        /// </summary>
        public async Task<Incident> UpdateStatusOnResolveResolutionAsync(Guid parentId, IncidentStatusChangeDto dto)
        {
            // Append a StatusUpdated audit entry after resolving the resolution
            var user = await _context.Users.FindAsync(parentId);
            // parentId must be an existing user id, otherwise UnauthorizedAccessException is
            // thrown.
            if (user == null)
                throw new UnauthorizedAccessException("User not found.");
            var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == dto.IncidentId && i.IsDeleted == false);
            // A missing or soft-deleted incident throws a plain Exception.
            if (incident == null)
                throw new Exception("Incident not found.");
            // The company may be null and is passed on as it is to the notification.
            var company = await _context.Companies.Where(x => !x.IsDeleted && x.Id == incident.CompanyId).FirstOrDefaultAsync();

            // An incident that is already Resolved is returned untouched, with no save, audit log
            // or notification.
            if (incident.Status != IncidentStatusEnum.Resolved)
            {
                var oldStatus = incident.Status;
                incident.Status = IncidentStatusEnum.Resolved;
                incident.LastModifiedBy = parentId;
                incident.LastModifiedDate = DateTime.UtcNow;
                // EF Core requires a transaction started by user code to run inside the execution
                // strategy when a retrying strategy is set, so the whole unit can be replayed
                // together.
                var strategy = _context.Database.CreateExecutionStrategy();
                await strategy.ExecuteAsync(async () =>
                {
                    await using var tx = await _context.Database.BeginTransactionAsync();
                    try
                    {
                        _context.Incidents.Update(incident);
                        // The incident is saved first and the audit log in a second SaveChanges.
                        // Both stay uncommitted until CommitAsync.
                        await _context.SaveChangesAsync();
                        // OldValue and NewValue use the "IncidentStatus: X" shape that
                        // ExtractOldStatus and ExtractNewStatus parse, so GetStatusChanges picks
                        // this log up. NewValue comes from dto.Status, while the incident itself
                        // is set to Resolved.
                        var auditLog = new IncidentAuditLog
                        {
                            IncidentId = incident.Id,
                            Action = IncidentActionEnum.StatusUpdated,
                            OldValue = $"IncidentStatus: {oldStatus}",
                            NewValue = $"IncidentStatus: {dto.Status}",
                            ModifiedBy = parentId,
                            UserId = parentId,
                            Reason = !string.IsNullOrEmpty(dto.Reason)
                                ? $"{IncidentActionEnum.IncidentResolved}"
                                : $"{IncidentActionEnum.IncidentResolved}",
                            ChangedFields = "IncidentStatus",
                            Timestamp =  DateTime.UtcNow
                        };
                        await _context.IncidentAuditLogs.AddAsync(auditLog);
                        await _context.SaveChangesAsync();

                        // The notification is sent before the commit. If it throws, the catch
                        // rolls back both saves and rethrows.
                        var notificationService = new IncidentNotificationService(this._context, _urlService, _documentManagerService);
                        await notificationService.SendIncidentStatusUpdatedNotification(incident, incident.Status, user, dto.Reason, company);
                        await tx.CommitAsync();
                    }
                    catch
                    {
                        await tx.RollbackAsync();
                        throw;
                    }
                });
            }

            return incident;
        }
        /// <summary>
        /// Finds who started the investigation and when, from the earliest StatusUpdated log and
        /// its user. It falls back to the incident's investigator and CreatedAt when there is no
        /// such log, the log has no user, or the log's NewValue is exactly "Open".
        /// </summary>
        private async Task<(User? User, string? UserRole, DateTime Timestamp)> GetInvestigationStartData(Guid incidentId, Guid companyId)
        {
            // First, try to find from audit logs
            var investigationStartLog = await _context.IncidentAuditLogs
                .AsNoTracking()
                .Include(a => a.User)
                .Where(a => a.IncidentId == incidentId &&
                           a.Action == IncidentActionEnum.StatusUpdated)
                .OrderBy(a => a.Timestamp)
                .FirstOrDefaultAsync();

            // If no audit log exists, use the incident data
            if (investigationStartLog == null || investigationStartLog.User == null || investigationStartLog.NewValue == "Open")
            {
                // The incident is read again here together with its investigator.
                var incident = await _context.Incidents
                    .Include(i => i.InvestigatorUser)
                    .FirstOrDefaultAsync(i => i.Id == incidentId);

                if (incident?.InvestigatorUser != null)
                {
                    var investigatorRole = await GetUserRoleAsync(incident.InvestigatorUser.Id, companyId);
                    // The fallback time is the incident's CreatedAt, not a log time.
                    return (incident.InvestigatorUser, investigatorRole, incident.CreatedAt);
                }
                else
                {
                    // With no investigator, the tuple holds a null user and role and the current
                    // UTC time, and GetInvestigationStart then returns null.
                    return (null, null, DateTime.UtcNow);
                }
            }


            // The role is resolved in the given company for the log's user.
            var role = await GetUserRoleAsync(investigationStartLog.User.Id, companyId);
            return (investigationStartLog.User, role, investigationStartLog.Timestamp);
        }

    }
    }
