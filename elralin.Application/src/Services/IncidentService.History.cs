/*
 * Assembles the read-only history timeline of one incident, scoped to the caller's parent id.
 * GetIncidentHistoryAsync resolves the caller, loads the incident with its related users and
 * breach assessments, and loads the incident's audit logs once; it then passes these to a chain of
 * builders that each add timeline entries. The entries are sorted and combined with the initial
 * and final determination details into an ApiResult, and any exception becomes a server-error
 * result. The builders share GetUserRoleAsync for role names, FormatHistoryDate for the caller's
 * timezone and formats, and ParseReassignmentPayload for reassignment JSON.
 */
using System.Text.Json;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using OneOf;

namespace elralin.Application.Services
{
    public partial class IncidentService : IIncidentService, IAppService
    {
        /// <summary>
        /// Returns Unauthorized when the token's user id has no Users row and NotFound when the
        /// incident is missing, soft-deleted or owned by another parent id. Otherwise it returns
        /// Success with the sorted entries.
        /// </summary>
        public async Task<ApiResult<IncidentHistoryResponse>> GetIncidentHistoryAsync(Guid incidentId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // The token's id is checked against the database, so a token for a removed user
                // fails here rather than later.
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult<IncidentHistoryResponse>.ResponseUnauthorized("No active user session found.");
                }

                // Every later lookup is scoped to this parent id: the incident filter and each
                // role query in GetUserRoleAsync.
                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                // The Include chains load every navigation the builders read (ReportedBy,
                // InvestigatorUser, FinalDeterminer and each assessment's Assessor), so the
                // builders can test those properties for null without issuing their own queries.
                var incident = await _context.Incidents
                    .Include(i => i.ReportedBy)
                    .Include(i => i.InvestigatorUser)
                    .Include(i => i.CreatedBy)
                    .Include(i => i.FinalDeterminer)
                    .Include(i => i.BreachAssessments)
                        .ThenInclude(ba => ba.Assessor)
                    .Include(i => i.BreachAssessments)
                        .ThenInclude(ba => ba.ChangedBy)
                    .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.UserId == parentId);

                if (incident == null)
                {
                    return ApiResult<IncidentHistoryResponse>.ResponseNotFound("Incident not found.");
                }

                // The logs are loaded once, newest first, and the same list is handed to every
                // builder. Each builder filters by action and re-sorts for itself, so this
                // ordering does not decide which log a builder picks. Including User lets builders
                // read each performer's name.
                var auditLogs = await _context.IncidentAuditLogs
                    .Include(log => log.User)
                    .Where(log => log.IncidentId == incidentId && !log.IsDeleted)
                    .OrderByDescending(log => log.Timestamp)
                    .ToListAsync();

                var historyEntries = new List<IncidentHistoryEntryResponse>();
                // Timezone and both format strings come from the caller's token and are passed
                // unchanged to every FormatHistoryDate call, so all entries share one rendering.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // 1. Incident Reported Entry
                var reportedEntry = await BuildIncidentReportedEntryAsync(incident, parentId, userTimezone, userDateFormat, userTimeFormat);
                // A null result means the builder's preconditions were not met, and that step is
                // left out of the timeline rather than shown empty.
                if (reportedEntry != null) historyEntries.Add(reportedEntry);

                // 2. Reassigned Entries
                var reassignedEntries = await BuildReassignedEntriesAsync(incident, auditLogs, parentId, userTimezone, userDateFormat, userTimeFormat);
                // The reassignment builder returns a list, possibly empty, so it is added with
                // AddRange and needs no null check.
                historyEntries.AddRange(reassignedEntries);

                // 3. Investigation Started Entry (PendingInitialDetermination)
                var investigationEntry = await BuildInvestigationStartedEntryAsync(incident, auditLogs, parentId, userTimezone, userDateFormat, userTimeFormat);
                if (investigationEntry != null) historyEntries.Add(investigationEntry);

                // 4. Initial Determination Entry
                var initialDeterminationEntry = await BuildInitialDeterminationEntryAsync(incident, auditLogs, parentId, userTimezone, userDateFormat, userTimeFormat);
                if (initialDeterminationEntry != null) historyEntries.Add(initialDeterminationEntry);

                // 5. Determination Confirmed Entry (Final Determination without revision)
                var confirmedEntry = await BuildDeterminationConfirmedEntryAsync(incident, auditLogs, parentId, userTimezone, userDateFormat, userTimeFormat);
                if (confirmedEntry != null) historyEntries.Add(confirmedEntry);

                // 6. Revision Entry
                var revisionEntry = await BuildRevisionEntryAsync(incident, auditLogs, parentId, userTimezone, userDateFormat, userTimeFormat);
                if (revisionEntry != null) historyEntries.Add(revisionEntry);

                // 7. Final Determination Entry
                var finalEntry = await BuildFinalDeterminationEntryAsync(incident, parentId, userTimezone, userDateFormat, userTimeFormat);
                if (finalEntry != null) historyEntries.Add(finalEntry);

                // Sort by entry type priority and timestamp desc
                historyEntries = historyEntries
                    .OrderByDescending(e => (int)e.EntryType)
                    .ThenByDescending(e => e.Timestamp)
                    .ToList();

                // Determination details
                var initialDetermination = await BuildInitialDeterminationResponseAsync(incident, parentId, userTimezone, userDateFormat, userTimeFormat);
                var finalDetermination = await BuildFinalDeterminationResponseAsync(incident, parentId, userTimezone, userDateFormat, userTimeFormat);

                // When IncidentNumber is null, a fallback is built from CreatedAt as two-digit
                // year, two-digit month and three-digit milliseconds. For example, year ending 24,
                // month 03 and 123 ms gives INC-2403123.
                var result = new IncidentHistoryResponse
                {
                    IncidentId = incident.Id,
                    IncidentNumber = incident.IncidentNumber ?? $"INC-{incident.CreatedAt:yyMMfff}",
                    HistoryEntries = historyEntries,
                    InitialDetermination = initialDetermination,
                    FinalDetermination = finalDetermination
                };

                return ApiResult<IncidentHistoryResponse>.ResponseSuccess(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetIncidentHistoryAsync: {Message}", ex.Message);
                // The inner exception's message is preferred when there is one, so the caller sees
                // the underlying cause rather than a wrapper message.
                return ApiResult<IncidentHistoryResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Looks up the compliance role name of a user within one organisation. A
        /// ComplianceOfficers row matches only if it is for this user, the user belongs to the
        /// parent id (as a child or as the parent itself), and the role was defined by that parent.
        /// The result is null when no row matches; with several matches, the first the query
        /// returns wins.
        /// </summary>
        private async Task<string?> GetUserRoleAsync(Guid userId, Guid parentId)
        {
            var officerEntry = await _context.ComplianceOfficers
                .Include(co => co.ComplianceRole)
                .Include(co => co.User)
                .Where(co => co.ComplianceUserId == userId
                             && (co.User.ParentId == parentId || co.User.Id == parentId)
                             && co.ComplianceRole.UserId == parentId)
                .FirstOrDefaultAsync();

            return officerEntry?.ComplianceRole?.Name;
        }

        /// <summary>
        /// Converts the UTC-or-stored time to the caller's timezone and renders it three ways. The
        /// combined string joins the two formats with a space, so "dd/MM/yyyy" and "HH:mm" give
        /// "dd/MM/yyyy HH:mm". A format string that .NET rejects throws, and that exception ends in
        /// the outer catch.
        /// </summary>
        private (string formattedDateTime, string formattedDate, string formattedTime) FormatHistoryDate(DateTime date, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var localized = _timezoneHelper.ConvertToLocalTime(date, userTimezone);
            var formattedDateTime = localized.ToString(userDateFormat + " " + userTimeFormat);
            var formattedDate = localized.ToString(userDateFormat);
            var formattedTime = localized.ToString(userTimeFormat);
            return (formattedDateTime, formattedDate, formattedTime);
        }

        private ReassignmentPayload? ParseReassignmentPayload(string payloadJson)
        {
            // Blank payloads are treated like unreadable ones: the caller receives null and skips
            // the log.
            if (string.IsNullOrWhiteSpace(payloadJson)) return null;
            try
            {
                return JsonSerializer.Deserialize<ReassignmentPayload>(payloadJson);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// One entry per reassignment log, oldest first (from IncidentService.11's
        /// GetReassignmentHistoryAsync). Logs whose payload names no existing new investigator are
        /// left out.
        /// </summary>
        private async Task<List<IncidentHistoryEntryResponse>> BuildReassignedEntriesAsync(Incident incident, List<IncidentAuditLog> auditLogs, Guid parentId, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            var reassignmentHistory = new List<IncidentHistoryEntryResponse>();
            var reassignmentLogs = auditLogs
                .Where(log => log.Action == IncidentActionEnum.Reassigned)
                .OrderBy(log => log.Timestamp)
                .ToList();

            foreach (var log in reassignmentLogs)
            {
                var payload = ParseReassignmentPayload(log.PayloadJson);
                // Logs without a parsed payload or without a new investigator id produce no entry.
                if (payload?.NewInvestigatorId == null)
                    continue;

                var newInvestigatorUser = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == payload.NewInvestigatorId.Value);
                if (newInvestigatorUser == null)
                    continue;

                // The from-role belongs to whoever wrote the log, and the to-role belongs to the
                // new investigator, each resolved with its own query per log.
                var fromRole = await GetUserRoleAsync(log.UserId, parentId);
                var toRole = await GetUserRoleAsync(payload.NewInvestigatorId.Value, parentId);
                // A log whose User was not loaded is attributed to "Unknown" rather than being
                // skipped.
                var performedBy = log.User != null
                    ? $"{log.User.FirstName} {log.User.LastName}".Trim()
                    : "Unknown";
                var reassignedTo = $"{newInvestigatorUser.FirstName} {newInvestigatorUser.LastName}".Trim();

                var (formattedTimestamp, formattedDate, formattedTime) = FormatHistoryDate(log.Timestamp, userTimezone, userDateFormat, userTimeFormat);

                reassignmentHistory.Add(new IncidentHistoryEntryResponse
                {
                    Id = log.Id,
                    EntryType = IncidentHistoryEntryTypeEnum.InvestigationReassigned,
                    Description = $"{performedBy} reassigned investigation",
                    UserName = performedBy,
                    UserRole = fromRole,
                    Timestamp = log.Timestamp,
                    FormattedTimestamp = formattedTimestamp,
                    FormattedDate = formattedDate,
                    FormattedTime = formattedTime,
                    Status = IncidentStatusEnum.Open,
                    StatusDisplayName = "Open",
                    ReassignedTo = reassignedTo,
                    ReassignedToRole = toRole,
                    ReassignedAt = log.Timestamp,
                    ReassignedAtFormatted = formattedTimestamp,
                    ReassignedAtDate = formattedDate,
                    ReassignedAtTime = formattedTime,
                    ReassignmentReason = payload.Reason
                });
            }

            return reassignmentHistory;
        }

        /// <summary>
        /// The investigation-started entry (from IncidentService.10's CreateInvestigationStartEntry),
        /// taken from the earliest InvestigationBegun log; none when the investigation has not begun.
        /// </summary>
        private async Task<IncidentHistoryEntryResponse?> BuildInvestigationStartedEntryAsync(Incident incident, List<IncidentAuditLog> auditLogs, Guid parentId, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            // The earliest InvestigationBegun log is used, so a later repeat of that action does
            // not move the start time.
            var investigationStartLog = auditLogs
                .Where(log => log.Action == IncidentActionEnum.InvestigationBegun)
                .OrderBy(log => log.Timestamp)
                .FirstOrDefault();
            if (investigationStartLog == null)
                return null;

            // When the log has no user, the incident's current investigator is credited. If both
            // are null, no entry is produced.
            var user = investigationStartLog.User ?? incident.InvestigatorUser;
            if (user == null)
                return null;
            var userRole = await GetUserRoleAsync(user.Id, parentId);
            var userName = $"{user.FirstName} {user.LastName}".Trim();
            var (formattedDateTime, formattedDate, formattedTime) = FormatHistoryDate(investigationStartLog.Timestamp, userTimezone, userDateFormat, userTimeFormat);

            return new IncidentHistoryEntryResponse
            {
                Id = investigationStartLog.Id,
                EntryType = IncidentHistoryEntryTypeEnum.InvestigationStarted,
                Description = $"Investigation started by {userName}",
                UserName = userName,
                UserRole = userRole,
                Timestamp = investigationStartLog.Timestamp,
                FormattedTimestamp = formattedDateTime,
                FormattedDate = formattedDate,
                FormattedTime = formattedTime,
                Status = IncidentStatusEnum.Investigating,
                StatusDisplayName = "Investigating",
                InvestigationStartedAt = investigationStartLog.Timestamp,
                InvestigationStartedAtFormatted = formattedDateTime
            };
        }

        /// <summary>
        /// Builds the reported entry from the incident row itself rather than from audit logs, and
        /// returns null when ReportedBy was not loaded. The Id is a new Guid on each call, so it
        /// differs between requests. AssignedTo names the incident's InvestigatorUser as loaded
        /// now, or "Unknown".
        /// </summary>
        private async Task<IncidentHistoryEntryResponse?> BuildIncidentReportedEntryAsync(Incident incident, Guid parentId, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            if (incident.ReportedBy == null) return null;
            var reportedByRole = await GetUserRoleAsync(incident.ReportedByUserId, parentId);
            var assignedToRole = await GetUserRoleAsync(incident.InvestigatorUserId, parentId);
            var assignedToName = incident.InvestigatorUser != null ? $"{incident.InvestigatorUser.FirstName} {incident.InvestigatorUser.LastName}".Trim() : "Unknown";

            var (formattedDateTime, formattedDate, formattedTime) = FormatHistoryDate(incident.DateReported, userTimezone, userDateFormat, userTimeFormat);

            return new IncidentHistoryEntryResponse
            {
                Id = Guid.NewGuid(),
                EntryType = IncidentHistoryEntryTypeEnum.IncidentReported,
                Description = $"Incident reported by {incident.ReportedBy.FirstName} {incident.ReportedBy.LastName}".Trim(),
                UserName = $"{incident.ReportedBy.FirstName} {incident.ReportedBy.LastName}".Trim(),
                UserRole = reportedByRole,
                Timestamp = incident.DateReported,
                FormattedTimestamp = formattedDateTime,
                FormattedDate = formattedDate,
                FormattedTime = formattedTime,
                Status = IncidentStatusEnum.Open,
                StatusDisplayName = "Open",
                AssignedTo = assignedToName,
                AssignedToRole = assignedToRole,
                ReportedAt = incident.DateReported,
                ReportedAtFormatted = formattedDateTime
            };
        }

        private async Task<IncidentHistoryEntryResponse?> BuildInitialDeterminationEntryAsync(Incident incident, List<IncidentAuditLog> auditLogs, Guid parentId, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            // Both the result and the date must be set. The date supplies the entry's timestamp,
            // and the result supplies MarkedAs.
            if (incident.InitialDeterminationResult == null || incident.InitialDeterminationDate == null) return null;

            var assessmentLog = auditLogs
                .Where(log => log.Action == IncidentActionEnum.AssessmentCompleted)
                .OrderByDescending(log => log.Timestamp)
                .FirstOrDefault();

            // The assessor is taken from the most recently created breach assessment. If there is
            // none, or it has no Assessor, the user of the latest AssessmentCompleted log is used
            // instead. With neither, no entry is produced.
            var assessor = incident.BreachAssessments?.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.Assessor ?? assessmentLog?.User;
            if (assessor == null) return null;

            var assessorRole = await GetUserRoleAsync(assessor.Id, parentId);
            var assessorName = $"{assessor.FirstName} {assessor.LastName}".Trim();
            // MarkedAs is the enum member's name, not a display label.
            var markedAs = incident.InitialDeterminationResult.Value.ToString();

            var (formattedDateTime, formattedDate, formattedTime) = FormatHistoryDate(incident.InitialDeterminationDate.Value, userTimezone, userDateFormat, userTimeFormat);

            return new IncidentHistoryEntryResponse
            {
                Id = assessmentLog?.Id ?? Guid.NewGuid(),
                EntryType = IncidentHistoryEntryTypeEnum.InitialDeterminationCompleted,
                Description = $"Initial determination completed by {assessorName}",
                UserName = assessorName,
                UserRole = assessorRole,
                Timestamp = incident.InitialDeterminationDate.Value,
                FormattedTimestamp = formattedDateTime,
                FormattedDate = formattedDate,
                FormattedTime = formattedTime,
                Status = IncidentStatusEnum.PendingComplianceReview,
                StatusDisplayName = "Pending Compliance Review",
                MarkedAs = markedAs,
                DeterminationResult = incident.InitialDeterminationResult.Value,
                Narrative = incident.InitialDeterminationNarrative,
                CompletedAt = incident.InitialDeterminationDate.Value,
                CompletedAtFormatted = formattedDateTime,
                HasViewableDetail = true,
                ViewDetailActionText = "View Initial Determination →"
            };
        }

        /// <summary>
        /// Adds a confirmed entry only when a final determination exists, there is no revision
        /// reason, and a matching review log is found. Its timestamp comes from that log rather
        /// than from FinalDeterminationDate.
        /// </summary>
        private async Task<IncidentHistoryEntryResponse?> BuildDeterminationConfirmedEntryAsync(Incident incident, List<IncidentAuditLog> auditLogs, Guid parentId, string userTimezone, string userDateFormat, string userTimeFormat)
        {
            if (incident.FinalDeterminationResult == null || incident.FinalDeterminationDate == null) return null;

            // Any non-blank DeterminationRevisionReason suppresses this entry, even when a
            // confirming review log exists.
            if (!string.IsNullOrWhiteSpace(incident.DeterminationRevisionReason))
            {
                return null;
            }
            else
            {
                // Only review entries whose payload text contains "Action":"Confirmed" count as
                // confirmations. This is a plain substring test, so a payload serialised with
                // spaces after the colon or with the property under another name will not match,
                // and no confirmed entry is produced.
                var confirmLog = auditLogs
                    .Where(log => log.Action == IncidentActionEnum.ComplianceOfficerReview &&
                                  !string.IsNullOrWhiteSpace(log.PayloadJson) &&
                                  log.PayloadJson.Contains("\"Action\":\"Confirmed\"", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(log => log.Timestamp)
                    .FirstOrDefault();

                if (confirmLog == null) return null;

                // The recorded final determiner takes precedence over the user who wrote the
                // confirming log.
                var confirmer = incident.FinalDeterminer ?? confirmLog.User;
                if (confirmer == null) return null;

                var confirmerRole = await GetUserRoleAsync(confirmer.Id, parentId);
                var confirmerName = $"{confirmer.FirstName} {confirmer.LastName}".Trim();

                var (formattedDateTime, formattedDate, formattedTime) = FormatHistoryDate(confirmLog.Timestamp, userTimezone, userDateFormat, userTimeFormat);

                return new IncidentHistoryEntryResponse
                {
                    Id = confirmLog.Id,
                    EntryType = IncidentHistoryEntryTypeEnum.DeterminationConfirmed,
                    Description = $"Initial determination confirmed by {confirmerName}",
                    UserName = confirmerName,
                    UserRole = confirmerRole,
                    Timestamp = confirmLog.Timestamp,
                    FormattedTimestamp = formattedDateTime,
                    FormattedDate = formattedDate,
                    FormattedTime = formattedTime,
                    Status = incident.Status,
                    StatusDisplayName = incident.Status.ToString(),
                    DeterminationResult = incident.FinalDeterminationResult.Value,
                    CompletedAt = confirmLog.Timestamp,
                    CompletedAtFormatted = formattedDateTime
                };
            }
        }
    }
}
