/*
 * Models an incident's history timeline. Each entry has a type, description, actor and timestamp,
 * plus optional status, determination, date, reassignment and breach-size fields that are nullable
 * so an entry can leave them unset. IncidentHistoryResponse bundles the entries for one incident
 * with its initial and final determinations. Most dates appear twice, as a nullable DateTime and
 * as a preformatted string.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentHistoryEntryResponse
    {
        public Guid Id { get; set; }
        public IncidentHistoryEntryTypeEnum EntryType { get; set; }
        public string Description { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string? UserRole { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// FormattedTimestamp carries the whole moment, and FormattedDate and FormattedTime carry
        /// its parts; all three default to empty strings rather than null.
        /// </summary>
        public string FormattedTimestamp { get; set; } = string.Empty;
        public string FormattedDate { get; set; } = string.Empty;
        public string FormattedTime { get; set; } = string.Empty;
        public IncidentStatusEnum? Status { get; set; }
        public string? StatusDisplayName { get; set; }
        public string? MarkedAs { get; set; }
        /// <summary>
        /// DeterminationResult is nullable, so an entry without a determination holds null rather
        /// than a default result.
        /// </summary>
        public BreachAssessmentResultEnum? DeterminationResult { get; set; }
        public string? Narrative { get; set; }
        public string? RevisionReason { get; set; }
        public DateTime? IncidentDate { get; set; }
        public string? IncidentDateFormatted { get; set; }
        public DateTime? DeterminationDate { get; set; }
        public string? DeterminationDateFormatted { get; set; }

        // New date properties
        public DateTime? DiscoveryDate { get; set; }
        public string? DiscoveryDateFormatted { get; set; }
        public DateTime? CompletedAt { get; set; }
        public string? CompletedAtFormatted { get; set; }
        public DateTime? InvestigationStartedAt { get; set; }
        public string? InvestigationStartedAtFormatted { get; set; }
        public DateTime? ReportedAt { get; set; }
        public string? ReportedAtFormatted { get; set; }
        public DateTime? RevisedAt { get; set; }
        public string? RevisedAtFormatted { get; set; }
        public DateTime? ReassignedAt { get; set; }
        public string? ReassignedAtFormatted { get; set; }
        /// <summary>
        /// The reassignment time is the only optional date that is also split into separate date
        /// and time strings.
        /// </summary>
        public string? ReassignedAtDate { get; set; }
        public string? ReassignedAtTime { get; set; }

        // Reassignment-specific properties
        public string? AssignedTo { get; set; }
        public string? AssignedToRole { get; set; }
        public string? ReassignedTo { get; set; }
        public string? ReassignedToRole { get; set; }
        public string? ReassignmentReason { get; set; }

        // Breach Size Classification (500+ rule)
        public BreachSizeClassificationEnum? BreachSizeClassification { get; set; }
        /// <summary>
        /// The breach size enum and its display name are both nullable and are set independently of
        /// each other here.
        /// </summary>
        public string? BreachSizeDisplayName { get; set; }

        public bool HasViewableDetail { get; set; }
        public string? ViewDetailActionText { get; set; }
    }

    public class IncidentHistoryResponse
    {
        public Guid IncidentId { get; set; }
        public string IncidentNumber { get; set; } = string.Empty;
        /// <summary>
        /// HistoryEntries starts empty, while both determinations are nullable and stay null until
        /// assigned.
        /// </summary>
        public List<IncidentHistoryEntryResponse> HistoryEntries { get; set; } = new();

        // Established determination info (initial)
        public DeterminationResponse? InitialDetermination { get; set; }
        
        // Final determination info (latest determination after revisions)
        public DeterminationResponse? FinalDetermination { get; set; }
    }
}
