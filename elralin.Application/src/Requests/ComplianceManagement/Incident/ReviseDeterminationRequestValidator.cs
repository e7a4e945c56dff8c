/*
 * Revises an incident's breach determination by reusing every field of
 * SubmitBreachAssessmentRequest plus a revision reason and a final outcome, but validates it with
 * its own narrower validator.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using System;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class ReviseDeterminationRequest : SubmitBreachAssessmentRequest
    {
        /// <summary>
        /// Defaults to empty and has no rule, so a revision with no reason still validates.
        /// </summary>
        public string RevisionReason { get; set; } = string.Empty;
        public string FinalOutcome { get; set; } = string.Empty;

        /// <summary>
        /// This override replaces the base ValidateAsync, so SubmitBreachAssessmentRequestValidator
        /// does not run for this request; only IncidentId, Result and FinalOutcome are checked.
        /// </summary>
        public override async Task ValidateAsync()
        {
            // Use the derived validator for this specific request
            ValidationResult = await LazyValidator
                .ValidateAsync<ReviseDeterminationRequestValidator>(this);
        }
    }

    public class ReviseDeterminationRequestValidator : AbstractValidator<ReviseDeterminationRequest>
    {
        /// <summary>
        /// Result must be a defined value other than Pending: Pending passes IsInEnum because it is
        /// a member, then fails NotEqual.
        /// </summary>
        public ReviseDeterminationRequestValidator()
        {
            // IncidentId validation
            RuleFor(x => x.IncidentId)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident ID");

            // Result (determination) validation
            RuleFor(x => x.Result)
                .IsInEnum()
                .WithMessage("{PropertyName} must be a valid breach assessment result.")
                .NotEqual(BreachAssessmentResultEnum.Pending)
                .WithMessage("Revised determination cannot be Pending.")
                .WithName("Revised Determination");

            // FinalOutcome validation
            RuleFor(x => x.FinalOutcome)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Final Outcome");
        }
    }
}
