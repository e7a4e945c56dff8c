/*
 * Carries a breach risk assessment for an incident: the determination result and justification,
 * four groups of factor answers each with optional notes, the narrative and reasoning text, and
 * optional discovery and size data. ValidateAsync runs SubmitBreachAssessmentRequestValidator
 * through LazyValidator and stores the outcome in ValidationResult; ReviseDeterminationRequest
 * inherits these fields and overrides that method.
 */
using elralin.Shared.Messages;
using elralin.Shared;
using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;
using System;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class SubmitBreachAssessmentRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public BreachAssessmentResultEnum Result { get; set; }
        /// <summary>
        /// Non-nullable strings start empty, so a field that is not bound is empty rather than
        /// null.
        /// </summary>
        public string Justification { get; set; } = string.Empty;

        /// <summary>
        /// Null means no count was supplied, as distinct from zero.
        /// </summary>
        public int? AffectedIndividualCount { get; set; }

        /// <summary>
        /// Factor answers are non-nullable, so a field missing from the input holds the enum's
        /// default value instead of null.
        /// </summary>
        public FactorAnswerEnum Factor1IncludesPHI { get; set; }
        public FactorAnswerEnum Factor1IncludesSensitiveIdentifiers { get; set; }
        public FactorAnswerEnum Factor1PotentiallyInvolvesMoreThan500 { get; set; }
        public FactorAnswerEnum Factor1WasPHIUnreadableOrUnusable { get; set; }
        public string? Factor1Notes { get; set; }


        public FactorAnswerEnum Factor2DisclosedToUnauthorizedPerson { get; set; }
        public FactorAnswerEnum Factor2WasPHIAccessedByMaliciousActor { get; set; }
        public FactorAnswerEnum Factor2RecipientIdentityKnown { get; set; }
        public FactorAnswerEnum Factor2RecipientObligatedToProtectPHI { get; set; }
        public string? Factor2Notes { get; set; }


        public FactorAnswerEnum Factor3EvidencePHIAccessed { get; set; }
        public FactorAnswerEnum Factor3EvidencePHIWasViewedOrUnderstood { get; set; }
        public FactorAnswerEnum Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated { get; set; }
        public FactorAnswerEnum Factor3EvidencePHIWasUsedInHarmfulManner { get; set; }
        public string? Factor3Notes { get; set; }


        public FactorAnswerEnum Factor4WereSafeguardsInPlace { get; set; }
        public FactorAnswerEnum Factor4WereMitigationStepsTakenPromptly { get; set; }
        public FactorAnswerEnum Factor4RecipientAskedToDeleteOrDestroy { get; set; }
        public FactorAnswerEnum Factor4RecipientConfirmedCompliance { get; set; }
        public string? Factor4Notes { get; set; }

        public string DeterminationNarrative { get; set; } = string.Empty;
        public string? MitigationSummary { get; set; }
        public string? FinalReasoning { get; set; }

        /// <summary>
        /// Unlike in SetupBreachNotificationsRequest, the discovery date and size classification
        /// are optional here and stay null when not supplied.
        /// </summary>
        public DateTime? DiscoveryDate { get; set; }
        public BreachSizeClassificationEnum? BreachSizeClassification { get; set; }
        /// <summary>
        /// Defaults to false when not supplied.
        /// </summary>
        public bool IsInitialDetermination { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<SubmitBreachAssessmentRequestValidator>(this);
        }
    }
}
