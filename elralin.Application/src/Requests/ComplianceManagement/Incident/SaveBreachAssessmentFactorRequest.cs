using Newtonsoft.Json;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident;

/// <summary>
/// Request DTO for saving a single breach assessment factor (used for autosaving each factor question).
/// </summary>
public class SaveBreachAssessmentFactorRequest : BaseRequestWithValidation
{
    /// <summary>
    /// The incident details ID.
    /// </summary>
    public Guid IncidentId { get; set; }

    /// <summary>
    /// The factor number (1-4).
    /// </summary>
    public int FactorNumber { get; set; }

    // Factor 1 fields
    public FactorAnswerEnum? Factor1IncludesPHI { get; set; }
    /// <summary>
    /// Every answer is nullable so a single factor can be autosaved while the other factors' fields
    /// stay unset.
    /// </summary>
    public FactorAnswerEnum? Factor1IncludesSensitiveIdentifiers { get; set; }
    public FactorAnswerEnum? Factor1PotentiallyInvolvesMoreThan500 { get; set; }
    public FactorAnswerEnum? Factor1WasPHIUnreadableOrUnusable { get; set; }
    public string? Factor1Notes { get; set; }

    // Factor 2 fields
    public FactorAnswerEnum? Factor2DisclosedToUnauthorizedPerson { get; set; }
    /// <summary>
    /// The validator checks only the incident ID and factor number, so any mix of factor fields
    /// passes regardless of which factor number is sent.
    /// </summary>
    public FactorAnswerEnum? Factor2WasPHIAccessedByMaliciousActor { get; set; }
    public FactorAnswerEnum? Factor2RecipientIdentityKnown { get; set; }
    public FactorAnswerEnum? Factor2RecipientObligatedToProtectPHI { get; set; }
    public string? Factor2Notes { get; set; }

    // Factor 3 fields
    public FactorAnswerEnum? Factor3EvidencePHIAccessed { get; set; }
    /// <summary>
    /// A field left null stays valid; nothing here ties answered fields to FactorNumber.
    /// </summary>
    public FactorAnswerEnum? Factor3EvidencePHIWasViewedOrUnderstood { get; set; }
    public FactorAnswerEnum? Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated { get; set; }
    public FactorAnswerEnum? Factor3EvidencePHIWasUsedInHarmfulManner { get; set; }
    public string? Factor3Notes { get; set; }

    // Factor 4 fields
    public FactorAnswerEnum? Factor4WereSafeguardsInPlace { get; set; }
    public FactorAnswerEnum? Factor4WereMitigationStepsTakenPromptly { get; set; }
    public FactorAnswerEnum? Factor4RecipientAskedToDeleteOrDestroy { get; set; }
    public FactorAnswerEnum? Factor4RecipientConfirmedCompliance { get; set; }
    public string? Factor4Notes { get; set; }

    /// <summary>
    /// Validates the breach assessment factor request.
    /// </summary>
    public override async Task ValidateAsync()
    {
        // The validator is resolved through LazyValidator, and its outcome is stored on
        // ValidationResult for the caller to inspect.
        ValidationResult = await LazyValidator.ValidateAsync<SaveBreachAssessmentFactorRequestValidator>(this);
    }
}
