/*
 * Carries an incident ID, discovery date, size classification and final outcome. ValidateAsync
 * runs ConfirmDeterminationRequestValidator on this instance and stores the outcome in the
 * inherited ValidationResult, so callers must await it before reading that result. Only IncidentId
 * and FinalOutcome have rules.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class ConfirmDeterminationRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        /// <summary>
        /// Actual discovery date of the breach.
        /// </summary>
        public DateTime? DiscoveryDate { get; set; }
        /// <summary>
        /// Like DiscoveryDate, this has no rule below, so null passes validation.
        /// </summary>
        public BreachSizeClassificationEnum? BreachSizeClassification { get; set; }
        /// <summary>
        /// Starts empty rather than null, so a request that never sets it fails the NotEmpty rule
        /// on FinalOutcome.
        /// </summary>
        public string FinalOutcome { get; set; } = string.Empty;

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<ConfirmDeterminationRequestValidator>(this);
        }
    }

    public class ConfirmDeterminationRequestValidator : AbstractValidator<ConfirmDeterminationRequest>
    {
        public ConfirmDeterminationRequestValidator()
        {
            RuleFor(x => x.IncidentId)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .WithName("Incident ID");

            RuleFor(x => x.FinalOutcome)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .WithName("Final Outcome");
        }
    }
}
