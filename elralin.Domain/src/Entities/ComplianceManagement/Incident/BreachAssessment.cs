/*
 * Stores one breach risk determination for an incident. It records who made it, the result, and
 * the answers to four groups of factor questions, each group with its own notes. It also records
 * the previous result, who changed it and when. Flags and DeterminedAt show where the record
 * stands among an incident's assessments.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.Incident;

/// <summary>
/// HIPAA four-factor breach risk assessment of an incident. An incident can have more than one
/// (initial and final determination).
/// </summary>
public class BreachAssessment : BaseEntity, IAggregateRoot, IAuditableEntity
{
    /// <summary>
    /// Only the id is held, with no navigation or ForeignKey attribute here, so this class links to
    /// its incident by value alone.
    /// </summary>
    public Guid IncidentId { get; set; }

    /// <summary>
    /// The attribute names the Assessor navigation, so EF Core uses AssessorId as that
    /// relationship's key instead of adding a shadow column; the string must match the property
    /// name.
    /// </summary>
    [ForeignKey("Assessor")]
    public Guid AssessorId { get; set; }
    public User? Assessor { get; set; }

    public BreachAssessmentResultEnum Result { get; set; }
    /// <summary>
    /// These change fields are all nullable, so an assessment whose result was never revised can
    /// leave every one of them empty.
    /// </summary>
    public BreachAssessmentResultEnum? PreviousResult { get; set; }
    /// <summary>
    /// Because ChangedById is a nullable Guid, EF Core treats the ChangedBy relationship as
    /// optional.
    /// </summary>
    [ForeignKey("ChangedBy")]
    public Guid? ChangedById { get; set; }
    public User? ChangedBy { get; set; }
    public DateTime? ChangedAt { get; set; }
    public string? Justification { get; set; }
    public string? MitigationSummary { get; set; }
    /// <summary>
    /// Left null for an initial determination.
    /// </summary>
    public string? FinalReasoning { get; set; }
    /// <summary>
    /// DeterminedAt is not nullable, so a record saved without setting it holds DateTime.MinValue.
    /// </summary>
    public DateTime DeterminedAt { get; set; }
    /// <summary>
    /// The two flags are independent bools; nothing in this class stops both from being true or
    /// both from being false.
    /// </summary>
    public bool IsInitialDetermination { get; set; }
    public bool IsFinalDetermination { get; set; }

    // Factor 1: nature and extent of the PHI
    public FactorAnswerEnum Factor1IncludesPHI { get; set; }
    public FactorAnswerEnum Factor1IncludesSensitiveIdentifiers { get; set; }
    public FactorAnswerEnum Factor1PotentiallyInvolvesMoreThan500 { get; set; }
    public FactorAnswerEnum Factor1WasPHIUnreadableOrUnusable { get; set; }
    public string? Factor1Notes { get; set; }

    // Factor 2: the unauthorised person or entity
    public FactorAnswerEnum Factor2DisclosedToUnauthorizedPerson { get; set; }
    public FactorAnswerEnum Factor2WasPHIAccessedByMaliciousActor { get; set; }
    public FactorAnswerEnum Factor2RecipientIdentityKnown { get; set; }
    public FactorAnswerEnum Factor2RecipientObligatedToProtectPHI { get; set; }
    public string? Factor2Notes { get; set; }

    // Factor 3: whether the PHI was acquired or viewed
    public FactorAnswerEnum Factor3EvidencePHIAccessed { get; set; }
    public FactorAnswerEnum Factor3EvidencePHIWasViewedOrUnderstood { get; set; }
    public FactorAnswerEnum Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated { get; set; }
    public FactorAnswerEnum Factor3EvidencePHIWasUsedInHarmfulManner { get; set; }
    public string? Factor3Notes { get; set; }

    // Factor 4: extent of risk mitigation
    public FactorAnswerEnum Factor4WereSafeguardsInPlace { get; set; }
    public FactorAnswerEnum Factor4WereMitigationStepsTakenPromptly { get; set; }
    public FactorAnswerEnum Factor4RecipientAskedToDeleteOrDestroy { get; set; }
    public FactorAnswerEnum Factor4RecipientConfirmedCompliance { get; set; }
    public string? Factor4Notes { get; set; }

    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
