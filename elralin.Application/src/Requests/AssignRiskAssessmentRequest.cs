/*
 * Holds a request to assign a risk assessment to a service provider and validates it with the
 * FluentValidation rules declared alongside it.
 */
using elralin.Shared.Messages;
using System;
using System.Threading.Tasks;
using FluentValidation;

namespace elralin.Application.Requests
{
    public class AssignRiskAssessmentRequest : BaseRequestWithValidation
    {
        public Guid ServiceProviderId { get; set; }
        public string? RecipientEmail { get; set; }
        public string? Message { get; set; }

        /// <summary>
        /// Builds a fresh validator on each call and stores the outcome in the inherited
        /// ValidationResult, replacing any earlier result; the run cannot be cancelled.
        /// </summary>
        public override async Task ValidateAsync()
        {
            var validator = new AssignRiskAssessmentRequestValidator();
            var result = await validator.ValidateAsync(this, CancellationToken.None);
            ValidationResult = result;
        }
    }

    public class AssignRiskAssessmentRequestValidator : AbstractValidator<AssignRiskAssessmentRequest>
    {
        public AssignRiskAssessmentRequestValidator()
        {
            RuleFor(x => x.ServiceProviderId)
                .NotEmpty()
                .WithMessage("Service Provider ID is required.");

            // Message is never checked, so only the provider identifier and the recipient email
            // decide validity.
            RuleFor(x => x.RecipientEmail)
                .NotEmpty()
                .WithMessage("Recipient Email is required.")
                .EmailAddress()
                .WithMessage("Recipient Email must be a valid email address.");
        }
    }
}
