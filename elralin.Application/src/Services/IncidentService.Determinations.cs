/*
 * Turns an incident's recorded breach determinations into two kinds of output: entries for the
 * incident's history timeline (a revision and a final determination) and detailed determination
 * views (initial and final) with the four risk-factor answers. Each builder first checks that the
 * incident fields it depends on are set and returns null when they are not, so callers must handle
 * a missing entry or view. The history builders look up the acting user's role through
 * GetUserRoleAsync using parentId. The view builders read the newest matching row from
 * _context.BreachAssessments for the incident and parentId. Every timestamp passes through
 * FormatHistoryDate with the caller's timezone, date format and time format, so all outputs render
 * dates the same way.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MediatR;
using AutoMapper;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Application.Requests;
using elralin.Shared.Enums.ComplianceManagement;
using System.Linq.Expressions;
using Microsoft.Extensions.Options;
using elralin.Shared.Constants;
using System.Web;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Shared.Enums;

namespace elralin.Application.Services;

public partial class IncidentService : IIncidentService, IAppService
{
    /// <summary>
    /// Builds the DeterminationRevised timeline entry. It needs a non-blank
    /// DeterminationRevisionReason and a FinalDeterminationDate on the incident, plus someone to
    /// credit as reviser. The reviser is the incident's FinalDeterminer, or else the user on the
    /// newest DeterminationChanged audit log. auditLogs is the caller's in-memory list, and only
    /// its Action, Timestamp, User and Id are read.
    /// </summary>
    private async Task<IncidentHistoryEntryResponse?> BuildRevisionEntryAsync(
        Incident incident,
        List<IncidentAuditLog> auditLogs,
        Guid parentId,
        string userTimezone,
        string userDateFormat,
        string userTimeFormat)
    {
        // Only show revision entry if revision reason exists
        if (string.IsNullOrWhiteSpace(incident.DeterminationRevisionReason) ||
            incident.FinalDeterminationDate == null)
        {
            // A whitespace-only reason counts as absent, as does a revision without a final
            // determination date. In either case no revision entry appears.
            return null;
        }
        
        // This is the newest DeterminationChanged log by Timestamp, or null if the list has none.
        // It serves only as a fallback source for the reviser and as the entry's Id. The entry's
        // time still comes from FinalDeterminationDate.
        var revisionLog = auditLogs
            .Where(al => al.Action == IncidentActionEnum.DeterminationChanged)
            .OrderByDescending(al => al.Timestamp)
            .FirstOrDefault();
        
        // Who performed the revision — FinalDeterminer; log user is the same person when revise was recorded
        var reviser = incident.FinalDeterminer ?? revisionLog?.User;
        // When neither FinalDeterminer nor a matching log user is available, the entry is dropped
        // even though a revision reason exists.
        if (reviser == null)
        {
            return null;
        }
        
        var reviserRole = await GetUserRoleAsync(reviser.Id, parentId);
        // C# interpolates a null name part as empty text, and Trim removes the leftover space. For
        // example, FirstName "Ana" with LastName null gives "Ana ", which becomes "Ana". A user
        // with both names null ends up with an empty name.
        var reviserName = $"{reviser.FirstName} {reviser.LastName}".Trim();
        
        // Format timestamp
        var (formatted, date, time) = FormatHistoryDate(
            incident.FinalDeterminationDate.Value,
            userTimezone,
            userDateFormat,
            userTimeFormat);
        
        // Without a DeterminationChanged log, the Id is a fresh GUID, so it differs on every call.
        // Timestamp, RevisedAt and RevisedAtFormatted all reuse FinalDeterminationDate and its
        // formatted text.
        return new IncidentHistoryEntryResponse
        {
            Id = revisionLog?.Id ?? Guid.NewGuid(),
            EntryType = IncidentHistoryEntryTypeEnum.DeterminationRevised,
            Description = $"Initial determination reviewed and revised by {reviserName}",
            UserName = reviserName,
            UserRole = reviserRole,
            Timestamp = incident.FinalDeterminationDate.Value,
            FormattedTimestamp = formatted,
            FormattedDate = date,
            FormattedTime = time,
            Status = null, // No status change for revision
            StatusDisplayName = "Revision",
            RevisionReason = incident.DeterminationRevisionReason,
            RevisedAt = incident.FinalDeterminationDate.Value,
            RevisedAtFormatted = formatted
        };
    }
    
    /// <summary>
    /// Builds the FinalDeterminationCompleted timeline entry from the incident's final result, date
    /// and determiner. Unlike the revision entry, it has no audit-log fallback: a FinalDeterminer
    /// that is null gives no entry.
    /// </summary>
    private async Task<IncidentHistoryEntryResponse?> BuildFinalDeterminationEntryAsync(
        Incident incident,
        Guid parentId,
        string userTimezone,
        string userDateFormat,
        string userTimeFormat)
    {
        // Only show final determination entry if it exists
        if (incident.FinalDeterminationResult == null || incident.FinalDeterminationDate == null)
        {
            // Both the result and the date must be set. A result without a date, or a date without
            // a result, yields null.
            return null;
        }
        
        var finalDeterminer = incident.FinalDeterminer;
        if (finalDeterminer == null)
        {
            return null;
        }
        
        // The role is looked up for the determiner within parentId, the same way the revision
        // entry looks up its reviser.
        var userRole = await GetUserRoleAsync(finalDeterminer.Id, parentId);
        var userName = $"{finalDeterminer.FirstName} {finalDeterminer.LastName}".Trim();
        // An enum's ToString yields the member name, and that name becomes StatusDisplayName.
        var resultText = incident.FinalDeterminationResult.Value.ToString();
        // Stays null when no breach size has been classified, so BreachSizeDisplayName is null as
        // well.
        var breachSizeText = incident.BreachSizeClassification?.ToString();
        
        // Use FinalDeterminationDate for timestamp and CompletedAt
        var timestampToUse = incident.FinalDeterminationDate.Value;
        // These three formatted parts describe the final determination time. The same formatted
        // value is reused below for both FormattedTimestamp and CompletedAtFormatted.
        var (formatted, date, time) = FormatHistoryDate(
            timestampToUse,
            userTimezone,
            userDateFormat,
            userTimeFormat);
        
        // Format IncidentDate, FinalDeterminationDate, and DiscoveryDate
        var incidentDateFormatted = FormatHistoryDate(incident.DateAndTimeOfIncident, userTimezone, userDateFormat, userTimeFormat).formattedDateTime;
        var determinationDateFormatted = FormatHistoryDate(incident.FinalDeterminationDate.Value, userTimezone, userDateFormat, userTimeFormat).formattedDateTime;
        // Discovery date is optional on the incident, so its formatted text is only produced when
        // the date exists and otherwise stays null.
        string? discoveryDateFormatted = null;
        if (incident.DiscoveryDate != null)
        {
            discoveryDateFormatted = FormatHistoryDate(incident.DiscoveryDate.Value, userTimezone, userDateFormat, userTimeFormat).formattedDateTime;
        }
        
        // Id is a new GUID on every call, so it cannot be used to match this entry across
        // requests. Status comes from the result: NotABreach maps to Closed, and every other
        // result maps to Breach.
        return new IncidentHistoryEntryResponse
        {
            Id = Guid.NewGuid(),
            EntryType = IncidentHistoryEntryTypeEnum.FinalDeterminationCompleted,
            Description = $"Final determination completed by {userName}",
            UserName = userName,
            UserRole = userRole,
            Timestamp = incident.FinalDeterminationDate.Value,
            FormattedTimestamp = formatted,
            FormattedDate = date,
            FormattedTime = time,
            Status = incident.FinalDeterminationResult == BreachAssessmentResultEnum.NotABreach 
                ? IncidentStatusEnum.Closed 
                : IncidentStatusEnum.Breach,
            StatusDisplayName = resultText,
            DeterminationResult = incident.FinalDeterminationResult.Value,
            Narrative = incident.FinalDeterminationNarrative,
            IncidentDate = incident.DateAndTimeOfIncident,
            IncidentDateFormatted = incidentDateFormatted,
            DeterminationDate = incident.FinalDeterminationDate.Value,
            DeterminationDateFormatted = determinationDateFormatted,
            DiscoveryDate = incident.DiscoveryDate,
            DiscoveryDateFormatted = discoveryDateFormatted,
            CompletedAt = incident.FinalDeterminationDate.Value,
            CompletedAtFormatted = formatted,
            BreachSizeClassification = incident.BreachSizeClassification,
            BreachSizeDisplayName = breachSizeText,
            HasViewableDetail = true,
            ViewDetailActionText = "View Final Determination →"
        };
    }
    
    /// <summary>
    /// Builds the full initial determination view. Result, date and narrative come from the
    /// incident. Justification, summaries and factor answers come from the newest assessment
    /// flagged IsInitialDetermination for this incident whose UserId equals parentId. There is no
    /// fallback query here, unlike the final view.
    /// </summary>
    private async Task<DeterminationResponse?> BuildInitialDeterminationResponseAsync(
        Incident incident,
        Guid parentId,
        string userTimezone,
        string userDateFormat,
        string userTimeFormat)
    {
        // Only return if initial determination has been made
        if (incident.InitialDeterminationResult == null || incident.InitialDeterminationDate == null)
        {
            // No initial result or date on the incident means no view, and the database is never
            // queried.
            return null;
        }
        
        // Get the initial determination assessment
        var assessment = await _context.BreachAssessments
            .Include(ba => ba.Assessor)
            .Where(ba => ba.IncidentId == incident.Id && ba.IsInitialDetermination && ba.UserId == parentId)
            .OrderByDescending(ba => ba.CreatedAt)
            .FirstOrDefaultAsync();
        
        // If the incident records an initial result but no flagged assessment exists for this
        // parentId, the view is still omitted entirely.
        if (assessment == null)
        {
            return null;
        }
        
        // Assessor is loaded by the Include in the query above. If it is missing, the name shows
        // "Unknown", while AssessorId is still copied from the assessment.
        var assessorName = assessment.Assessor != null
            ? $"{assessment.Assessor.FirstName} {assessment.Assessor.LastName}".Trim()
            : "Unknown";
        
        // Only the combined date-and-time text is kept from the formatting result.
        var formattedDate = FormatHistoryDate(
            incident.InitialDeterminationDate.Value,
            userTimezone,
            userDateFormat,
            userTimeFormat).formattedDateTime;
        
        // The factor numbers and names are fixed text. The answers under them are copied field by
        // field from the assessment, so a new assessment column needs a matching line here and in
        // the final view.
        return new DeterminationResponse
        {
            Id = assessment.Id,
            IncidentId = incident.Id,
            AssessorName = assessorName,
            AssessorId = assessment.AssessorId,
            Result = incident.InitialDeterminationResult.Value,
            ResultDisplayName = incident.InitialDeterminationResult.Value.ToString(),
            DeterminedAt = incident.InitialDeterminationDate.Value,
            DeterminedAtFormatted = formattedDate,
            Narrative = incident.InitialDeterminationNarrative,
            Justification = assessment.Justification,
            MitigationSummary = assessment.MitigationSummary,
            FinalReasoning = assessment.FinalReasoning,
            Factor1 = new Factor1Response
            {
                FactorNumber = 1,
                FactorName = "Nature and Extent of PHI Involved",
                Notes = assessment.Factor1Notes,
                IncludesPHI = assessment.Factor1IncludesPHI,
                IncludesSensitiveIdentifiers = assessment.Factor1IncludesSensitiveIdentifiers,
                PotentiallyInvolvesMoreThan500 = assessment.Factor1PotentiallyInvolvesMoreThan500,
                WasPHIUnreadableOrUnusable = assessment.Factor1WasPHIUnreadableOrUnusable
            },
            Factor2 = new Factor2Response
            {
                FactorNumber = 2,
                FactorName = "Unauthorized Person Who Accessed or Received the PHI",
                Notes = assessment.Factor2Notes,
                DisclosedToUnauthorizedPerson = assessment.Factor2DisclosedToUnauthorizedPerson,
                WasPHIAccessedByMaliciousActor = assessment.Factor2WasPHIAccessedByMaliciousActor,
                RecipientIdentityKnown = assessment.Factor2RecipientIdentityKnown,
                RecipientObligatedToProtectPHI = assessment.Factor2RecipientObligatedToProtectPHI
            },
            Factor3 = new Factor3Response
            {
                FactorNumber = 3,
                FactorName = "Whether PHI Was Actually Acquired, Viewed, or Used",
                Notes = assessment.Factor3Notes,
                EvidencePHIAccessed = assessment.Factor3EvidencePHIAccessed,
                EvidencePHIWasViewedOrUnderstood = assessment.Factor3EvidencePHIWasViewedOrUnderstood,
                EvidencePHIWasCopiedDownloadedOrExfiltrated = assessment.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated,
                EvidencePHIWasUsedInHarmfulManner = assessment.Factor3EvidencePHIWasUsedInHarmfulManner
            },
            Factor4 = new Factor4Response
            {
                FactorNumber = 4,
                FactorName = "Extent to Which Risk Has Been Mitigated",
                Notes = assessment.Factor4Notes,
                WereSafeguardsInPlace = assessment.Factor4WereSafeguardsInPlace,
                WereMitigationStepsTakenPromptly = assessment.Factor4WereMitigationStepsTakenPromptly,
                RecipientAskedToDeleteOrDestroy = assessment.Factor4RecipientAskedToDeleteOrDestroy,
                RecipientConfirmedCompliance = assessment.Factor4RecipientConfirmedCompliance
            }
        };
    }
    
    /// <summary>
    /// Builds the final determination view. It prefers the newest assessment flagged
    /// IsFinalDetermination for this incident and parentId, and otherwise falls back to the newest
    /// assessment of any kind. Unlike the initial view, it still returns a response when no
    /// assessment exists at all, in which case every assessment-derived field is null.
    /// </summary>
    private async Task<DeterminationResponse?> BuildFinalDeterminationResponseAsync(
        Incident incident,
        Guid parentId,
        string userTimezone,
        string userDateFormat,
        string userTimeFormat)
    {
        // Only return if final determination has been made
        if (incident.FinalDeterminationResult == null || incident.FinalDeterminationDate == null)
        {
            return null;
        }
        
        // Get the final determination assessment
        var assessment = await _context.BreachAssessments
            .Include(ba => ba.Assessor)
            .Where(ba => ba.IncidentId == incident.Id && ba.IsFinalDetermination && ba.UserId == parentId)
            .OrderByDescending(ba => ba.CreatedAt)
            .FirstOrDefaultAsync();
        
        // If no assessment found with IsFinalDetermination flag, try to get the latest assessment for this user
        if (assessment == null)
        {
            // The fallback ignores both determination flags. It can therefore return an initial
            // determination assessment, whose factor answers then appear in the final view.
            assessment = await _context.BreachAssessments
                .Include(ba => ba.Assessor)
                .Where(ba => ba.IncidentId == incident.Id && ba.UserId == parentId)
                .OrderByDescending(ba => ba.CreatedAt)
                .FirstOrDefaultAsync();
        }
        
        // Name priority is FinalDeterminer, then the assessment's Assessor, then "Unknown".
        var assessorName = incident.FinalDeterminer != null
            ? $"{incident.FinalDeterminer.FirstName} {incident.FinalDeterminer.LastName}".Trim()
            : assessment?.Assessor != null
            ? $"{assessment.Assessor.FirstName} {assessment.Assessor.LastName}".Trim()
            : "Unknown";
        
        // Id priority is FinalDeterminerId, then the assessment's AssessorId, then Guid.Empty.
        // Name and id are resolved separately. If FinalDeterminerId is set but FinalDeterminer was
        // not loaded, the id comes from the incident while the name comes from the assessment.
        var assessorId = incident.FinalDeterminerId ?? assessment?.AssessorId ?? Guid.Empty;
        
        var formattedDate = FormatHistoryDate(
            incident.FinalDeterminationDate.Value,
            userTimezone,
            userDateFormat,
            userTimeFormat).formattedDateTime;
        
        // As in the timeline entry, discovery date text is produced only when the incident has
        // one.
        string? discoveryDateFormatted = null;
        if (incident.DiscoveryDate != null)
        {
            discoveryDateFormatted = FormatHistoryDate(incident.DiscoveryDate.Value, userTimezone, userDateFormat, userTimeFormat).formattedDateTime;
        }
        
        // Id is null when no assessment was found. The four factor objects are always created, so
        // callers get non-null factors whose fields may all be null. Discovery date and breach
        // size are filled here, while the initial view leaves them unset.
        var determinationResponse = new DeterminationResponse
        {
            Id = assessment?.Id,
            IncidentId = incident.Id,
            AssessorName = assessorName,
            AssessorId = assessorId,
            Result = incident.FinalDeterminationResult.Value,
            ResultDisplayName = incident.FinalDeterminationResult.Value.ToString(),
            DeterminedAt = incident.FinalDeterminationDate.Value,
            DeterminedAtFormatted = formattedDate,
            Narrative = incident.FinalDeterminationNarrative,
            Justification = assessment?.Justification,
            MitigationSummary = assessment?.MitigationSummary,
            FinalReasoning = assessment?.FinalReasoning,
            // Populate discovery date from incident
            DiscoveryDate = incident.DiscoveryDate,
            DiscoveryDateFormatted = discoveryDateFormatted,
            // Populate breach size classification
            BreachSizeClassification = incident.BreachSizeClassification,
            BreachSizeDisplayName = incident.BreachSizeClassification?.ToString(),
            Factor1 = new Factor1Response
            {
                FactorNumber = 1,
                FactorName = "Nature and Extent of PHI Involved",
                Notes = assessment?.Factor1Notes,
                IncludesPHI = assessment?.Factor1IncludesPHI,
                IncludesSensitiveIdentifiers = assessment?.Factor1IncludesSensitiveIdentifiers,
                PotentiallyInvolvesMoreThan500 = assessment?.Factor1PotentiallyInvolvesMoreThan500,
                WasPHIUnreadableOrUnusable = assessment?.Factor1WasPHIUnreadableOrUnusable
            },
            Factor2 = new Factor2Response
            {
                FactorNumber = 2,
                FactorName = "Unauthorized Person Who Accessed or Received the PHI",
                Notes = assessment?.Factor2Notes,
                DisclosedToUnauthorizedPerson = assessment?.Factor2DisclosedToUnauthorizedPerson,
                WasPHIAccessedByMaliciousActor = assessment?.Factor2WasPHIAccessedByMaliciousActor,
                RecipientIdentityKnown = assessment?.Factor2RecipientIdentityKnown,
                RecipientObligatedToProtectPHI = assessment?.Factor2RecipientObligatedToProtectPHI
            },
            Factor3 = new Factor3Response
            {
                FactorNumber = 3,
                FactorName = "Whether PHI Was Actually Acquired, Viewed, or Used",
                Notes = assessment?.Factor3Notes,
                EvidencePHIAccessed = assessment?.Factor3EvidencePHIAccessed,
                EvidencePHIWasViewedOrUnderstood = assessment?.Factor3EvidencePHIWasViewedOrUnderstood,
                EvidencePHIWasCopiedDownloadedOrExfiltrated = assessment?.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated,
                EvidencePHIWasUsedInHarmfulManner = assessment?.Factor3EvidencePHIWasUsedInHarmfulManner
            },
            Factor4 = new Factor4Response
            {
                FactorNumber = 4,
                FactorName = "Extent to Which Risk Has Been Mitigated",
                Notes = assessment?.Factor4Notes,
                WereSafeguardsInPlace = assessment?.Factor4WereSafeguardsInPlace,
                WereMitigationStepsTakenPromptly = assessment?.Factor4WereMitigationStepsTakenPromptly,
                RecipientAskedToDeleteOrDestroy = assessment?.Factor4RecipientAskedToDeleteOrDestroy,
                RecipientConfirmedCompliance = assessment?.Factor4RecipientConfirmedCompliance
            }
        };
        
        return determinationResponse;
    }

    /// <summary>
    /// Holds an old and a new investigator id plus a reason. All three are nullable, so any of them
    /// may be absent.
    /// </summary>
    private class ReassignmentPayload
    {
        public Guid? OldInvestigatorId { get; set; }
        public Guid? NewInvestigatorId { get; set; }
        public string? Reason { get; set; }
    }
}
