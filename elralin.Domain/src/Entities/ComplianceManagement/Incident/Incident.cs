/*
 * Incident record covering the report, investigation, closure, compliance officer review and
 * breach determination. Seven User navigations are each tied to their own key by ForeignKey
 * attributes. The reporter, investigator, creator and user keys are required, while the closer,
 * reviewer and final determiner keys are nullable. Notes, breach assessments, notification
 * settings and compliance documents hang off the incident in nullable collections.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    public class Incident : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        [ForeignKey("ReportedBy")]
        public Guid ReportedByUserId { get; set; }
        /// <summary>
        /// DateAndTimeOfIncident and DateReported are required, while DiscoveryDate further down is
        /// nullable and WhenDiscovered is free text.
        /// </summary>
        public DateTime DateAndTimeOfIncident { get; set; }
        public DateTime DateReported { get; set; }
        [ForeignKey("InvestigatorUser")]
        public Guid InvestigatorUserId { get; set; }
        /// <summary>
        /// Title and IncidentDetail have no initializer, so a new instance holds null in both until
        /// they are set.
        /// </summary>
        public string Title { get; set; }
        public string? IncidentNumber { get; set; }
        public IncidentTypeEnum IncidentType { get; set; }
        public IncidentCategoryEnum Category { get; set; }
        public string IncidentDetail { get; set; }
        public string? WhenDiscovered { get; set; }
        public string? WhenInformedSuperior { get; set; }
        public string? ImmediateActionsTaken { get; set; }
        public string? PreventionSuggestions { get; set; }
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        
        /// <summary>
        /// Status is stored on its own; the closure fields below are nullable, and nothing in this
        /// class sets them when Status changes.
        /// </summary>
        public IncidentStatusEnum Status { get; set; }
        
        [ForeignKey("ClosedBy")]
        public Guid? ClosedById { get; set; }
        public DateTime? ClosedAt { get; set; }
        public string? ClosureSummary { get; set; }
        
        // Compliance Officer Review
        [ForeignKey("ReviewedByComplianceOfficer")]
        public Guid? ReviewedByComplianceOfficerId { get; set; }
        /// <summary>
        /// The reviewer key, review time and review comments are separate nullable fields, so any
        /// of them can be stored without the others.
        /// </summary>
        public DateTime? ReviewedByComplianceOfficerAt { get; set; }
        public string? ComplianceOfficerReviewComments { get; set; }
        
        // Compliance Document
        [ForeignKey("ComplianceDocument")]
        public Guid? ComplianceDocumentId { get; set; }
        
        // Breach Determination
        public DateTime? DiscoveryDate { get; set; }
        public BreachSizeClassificationEnum? BreachSizeClassification { get; set; }
        /// <summary>
        /// The initial and final determinations each keep their own result, narrative and date, so
        /// both findings can be held at once; DeterminationRevisionReason holds text beside them.
        /// </summary>
        public BreachAssessmentResultEnum? InitialDeterminationResult { get; set; }
        public string? InitialDeterminationNarrative { get; set; }
        public DateTime? InitialDeterminationDate { get; set; }
        public BreachAssessmentResultEnum? FinalDeterminationResult { get; set; }
        public string? FinalDeterminationNarrative { get; set; }
        public DateTime? FinalDeterminationDate { get; set; }
        [ForeignKey("FinalDeterminer")]
        public Guid? FinalDeterminerId { get; set; }
        public string? DeterminationRevisionReason { get; set; }
        
        // Navigation Properties
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public User CreatedBy { get; set; }
        public User InvestigatorUser { get; set; }
        public User ReportedBy { get; set; }
        public User? ClosedBy { get; set; }
        public User? ReviewedByComplianceOfficer { get; set; }
        public User? FinalDeterminer { get; set; }
        public User User { get; set; }
        
        // Compliance Document Navigation
        public ComplianceDocument? ComplianceDocument { get; set; }
        /// <summary>
        /// ComplianceDocument is a single optional link through ComplianceDocumentId, while
        /// ComplianceDocuments is a separate collection; this class does not tie the two together.
        /// </summary>
        public ICollection<ComplianceDocument>? ComplianceDocuments { get; set; }
        
        // Collections
        public ICollection<InvestigationNote>? InvestigationNotes { get; set; }
        /// <summary>
        /// The notes collection above and these two are nullable with no initializer, so any code
        /// that reads them must handle null when they have not been loaded or assigned.
        /// </summary>
        public ICollection<BreachAssessment>? BreachAssessments { get; set; }
        public ICollection<BreachNotificationSetting>? BreachNotificationSettings { get; set; }
    }
}
