/*
 * Carries a compliance officer's review of an existing incident; ValidateAsync runs
 * ReviewIncidentByComplianceOfficerRequestValidator through LazyValidator and stores the outcome
 * in ValidationResult.
 */
using System;
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class ReviewIncidentByComplianceOfficerRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public string? ReviewComments { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<ReviewIncidentByComplianceOfficerRequestValidator>(this);
        }
    }

    public class ReviewIncidentByComplianceOfficerRequestValidator : AbstractValidator<ReviewIncidentByComplianceOfficerRequest>
    {
        public ReviewIncidentByComplianceOfficerRequestValidator()
        {
            // Only IncidentId is checked, and Guid.Empty fails; ReviewComments may be null or
            // empty.
            RuleFor(x => x.IncidentId)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident ID");
        }
    }
}
