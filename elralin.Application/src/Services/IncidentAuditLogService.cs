/*
 * Records actions taken on incidents as IncidentAuditLog rows and reads them back per incident.
 * Every Log...Async helper builds a fixed description and an anonymous payload for one kind of
 * event and passes both to LogActionAsync. LogActionAsync stamps the UTC time, serializes the
 * payload to JSON and saves at once. GetAuditLogsAsync returns the stored entries for one
 * incident, newest first, and skips soft-deleted rows. All methods share the injected
 * DatabaseContext, so each log call also commits whatever else is pending on that context.
 */
using elralin.Shared.Abstractions;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.ComplianceManagement;
using System.Text.Json;

namespace elralin.Application.Services;

public class IncidentAuditLogService : IAppService
{
    private readonly DatabaseContext _context;

    public IncidentAuditLogService(DatabaseContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Logs an action performed on an incident
    /// </summary>
    public async Task LogActionAsync(
        Guid incidentId,
        Guid userId,
        IncidentActionEnum action,
        string description,
        object? payload = null)
    {
        // Timestamp is taken here rather than from the caller, so it shows when the entry was
        // written, in UTC. A null payload stores a null PayloadJson rather than the JSON text
        // null. Any other object is serialized with the default System.Text.Json options, so
        // property names keep their PascalCase and null members are written out as null.
        var log = new IncidentAuditLog
        {
            IncidentId = incidentId,
            UserId = userId,
            Timestamp = DateTime.UtcNow,
            Action = action,
            Description = description,
            PayloadJson = payload != null ? JsonSerializer.Serialize(payload) : null
        };

        _context.IncidentAuditLogs.Add(log);
        // Saving here makes each log call its own commit. Because the context is shared, changes
        // the caller has staged but not yet saved are committed by this same call.
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Logs incident creation
    /// </summary>
    public async Task LogIncidentCreatedAsync(Guid incidentId, Guid userId, string incidentNumber)
    {
        // The incident number appears both in the readable description and in the payload, so it
        // can be read without parsing text.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.Created,
            $"Incident {incidentNumber} was created",
            new { IncidentNumber = incidentNumber }
        );
    }

    /// <summary>
    /// Logs investigation being begun
    /// </summary>
    public async Task LogInvestigationBegunAsync(Guid incidentId, Guid userId)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.InvestigationBegun,
            "Investigation was begun",
            null
        );
    }

    /// <summary>
    /// Logs incident reassignment
    /// </summary>
    public async Task LogReassignmentAsync(Guid incidentId, Guid userId, Guid oldInvestigatorId, Guid newInvestigatorId, string? reason = null)
    {
        // The description embeds both investigator Guids, but the optional reason is kept only in
        // the payload, where a missing reason is stored as null.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.Reassigned,
            $"Incident was reassigned from investigator {oldInvestigatorId} to {newInvestigatorId}",
            new { OldInvestigatorId = oldInvestigatorId, NewInvestigatorId = newInvestigatorId, Reason = reason }
        );
    }

    /// <summary>
    /// Logs file upload
    /// </summary>
    public async Task LogFileUploadedAsync(Guid incidentId, Guid userId, string fileName)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.FileUploaded,
            $"File '{fileName}' was uploaded",
            new { FileName = fileName }
        );
    }

    /// <summary>
    /// Logs note added
    /// </summary>
    public async Task LogNoteAddedAsync(Guid incidentId, Guid userId, Guid noteId)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.NoteAdded,
            "Investigation note was added",
            new { NoteId = noteId }
        );
    }

    /// <summary>
    /// Logs assessment factor saved
    /// </summary>
    public async Task LogAssessmentFactorSavedAsync(Guid incidentId, Guid userId, int factorNumber)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.AssessmentFactorSaved,
            $"Assessment Factor {factorNumber} was saved",
            new { FactorNumber = factorNumber }
        );
    }

    /// <summary>
    /// Logs assessment completion
    /// </summary>
    public async Task LogAssessmentCompletedAsync(Guid incidentId, Guid userId, BreachAssessmentResultEnum result, string? justification = null)
    {
        // Enum values are turned into their names with ToString before serializing, because
        // System.Text.Json writes enums as numbers by default. The other helpers that carry enums
        // use the same conversion.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.AssessmentCompleted,
            $"Assessment was completed with result: {result}",
            new { Result = result.ToString(), Justification = justification }
        );
    }

    /// <summary>
    /// Logs determination change with justification
    /// </summary>
    public async Task LogDeterminationChangedAsync(Guid incidentId, Guid userId, BreachAssessmentResultEnum previousResult, BreachAssessmentResultEnum newResult, string justification)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.DeterminationChanged,
            $"Determination was changed from {previousResult} to {newResult}",
            new 
            { 
                PreviousResult = previousResult.ToString(), 
                NewResult = newResult.ToString(), 
                Justification = justification 
            }
        );
    }

    /// <summary>
    /// Logs status update
    /// </summary>
    public async Task LogStatusUpdatedAsync(Guid incidentId, Guid userId, IncidentStatusEnum oldStatus, IncidentStatusEnum newStatus)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.StatusUpdated,
            $"Status was updated from {oldStatus} to {newStatus}",
            new { OldStatus = oldStatus.ToString(), NewStatus = newStatus.ToString() }
        );
    }

    /// <summary>
    /// Logs Compliance Officer review
    /// </summary>
    public async Task LogComplianceOfficerReviewAsync(Guid incidentId, Guid userId, string? comments = null)
    {
        // Comments may be null, but the payload object still exists and holds Comments as null.
        // The investigation-begun entry, by contrast, stores no payload at all.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.ComplianceOfficerReview,
            "Incident was reviewed by Compliance Officer",
            new { Comments = comments }
        );
    }

    /// <summary>
    /// Logs incident closure
    /// </summary>
    public async Task LogIncidentClosedAsync(Guid incidentId, Guid userId, string? summary = null)
    {
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.Closed,
            "Incident was closed",
            new { Summary = summary }
        );
    }

    /// <summary>
    /// Logs initial determination submission
    /// </summary>
    public async Task LogInitialDeterminationSubmittedAsync(Guid incidentId, Guid userId, BreachAssessmentResultEnum result, string narrative)
    {
        // This shares the AssessmentCompleted action with LogAssessmentCompletedAsync. The two are
        // told apart only by their description and payload shape, which has Narrative instead of
        // Justification.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.AssessmentCompleted,
            $"Initial determination submitted: {result}",
            new { Result = result.ToString(), Narrative = narrative }
        );
    }

    /// <summary>
    /// Logs Compliance Officer confirming determination
    /// </summary>
    public async Task LogComplianceOfficerConfirmDeterminationAsync(Guid incidentId, Guid userId, BreachAssessmentResultEnum initialResult, string finalOutcome)
    {
        // This is logged under ComplianceOfficerReview, like LogComplianceOfficerReviewAsync. The
        // payload's Action field set to Confirmed is what marks it as a confirmation.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.ComplianceOfficerReview,
            $"Compliance Officer confirmed determination: {initialResult}",
            new { InitialResult = initialResult.ToString(), FinalOutcome = finalOutcome, Action = "Confirmed" }
        );
    }

    /// <summary>
    /// Logs Compliance Officer revising determination
    /// </summary>
    public async Task LogComplianceOfficerReviseDeterminationAsync(Guid incidentId, Guid userId, BreachAssessmentResultEnum initialResult, BreachAssessmentResultEnum revisedResult, string revisionReason, string finalOutcome)
    {
        // This uses DeterminationChanged, the same action as LogDeterminationChangedAsync. Action
        // set to Revised in the payload marks it as the officer's revision.
        await LogActionAsync(
            incidentId,
            userId,
            IncidentActionEnum.DeterminationChanged,
            $"Compliance Officer revised determination from {initialResult} to {revisedResult}",
            new { InitialResult = initialResult.ToString(), RevisedResult = revisedResult.ToString(), RevisionReason = revisionReason, FinalOutcome = finalOutcome, Action = "Revised" }
        );
    }

    /// <summary>
    /// Gets audit logs for an incident
    /// </summary>
    public async Task<List<IncidentAuditLog>> GetAuditLogsAsync(Guid incidentId)
    {
        // Each entry is loaded with its related User, and soft-deleted rows are excluded. Ordering
        // by Timestamp descending puts the most recent action first. An incident with no entries
        // yields an empty list, not null.
        return await _context.IncidentAuditLogs
            .Include(log => log.User)
            .Where(log => log.IncidentId == incidentId && !log.IsDeleted)
            .OrderByDescending(log => log.Timestamp)
            .ToListAsync();
    }
}
