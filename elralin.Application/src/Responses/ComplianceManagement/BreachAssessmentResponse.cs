/*
 * Carries one breach assessment of an incident: who made it, when, the result as an enum plus a
 * separate display string, free-text reasoning, and per-factor answers. Every factor entry derives
 * from the abstract FactorResponseBase, which holds number, name and notes. Factor1Response and
 * Factor2Response add their own nullable answer fields.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement;

public class BreachAssessmentResponse
{
    public Guid Id { get; set; }
    public Guid IncidentId { get; set; }
    public string? AssessorName { get; set; }
    public Guid AssessorId { get; set; }
    public BreachAssessmentResultEnum Result { get; set; }
    public string? ResultDisplayName { get; set; }
    public DateTime DeterminedAt { get; set; }
    public string? Justification { get; set; }
    public string? MitigationSummary { get; set; }
    public string? FinalReasoning { get; set; }
    /// <summary>
    /// Initial and final are separate booleans; nothing here stops both or neither from being set.
    /// </summary>
    public bool IsInitialDetermination { get; set; }
    public bool IsFinalDetermination { get; set; }
    /// <summary>
    /// Starts as an empty list, not null. Elements are typed as the base class, so a caller casts
    /// to a factor subclass to read its answers.
    /// </summary>
    public List<FactorResponseBase> Factors { get; set; } = new();
}

public abstract class FactorResponseBase
{
    public int FactorNumber { get; set; }
    public string? FactorName { get; set; }
    public string? Notes { get; set; }
}

public class Factor1Response : FactorResponseBase
{
    /// <summary>
    /// A null answer stays distinct from every FactorAnswerEnum value.
    /// </summary>
    public FactorAnswerEnum? IncludesPHI { get; set; }
    public FactorAnswerEnum? IncludesSensitiveIdentifiers { get; set; }
    public FactorAnswerEnum? PotentiallyInvolvesMoreThan500 { get; set; }
    public FactorAnswerEnum? WasPHIUnreadableOrUnusable { get; set; }
}

public class Factor2Response : FactorResponseBase
{
    public FactorAnswerEnum? DisclosedToUnauthorizedPerson { get; set; }
    public FactorAnswerEnum? WasPHIAccessedByMaliciousActor { get; set; }
    public FactorAnswerEnum? RecipientIdentityKnown { get; set; }
    public FactorAnswerEnum? RecipientObligatedToProtectPHI { get; set; }
}
