/*
 * Carries a new status for an incident. Awaiting ValidateAsync runs the validator below through
 * LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class UpdateIncidentStatusRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public IncidentStatusEnum Status { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UpdateIncidentStatusRequestValidator>(this);
        }
    }

    public class UpdateIncidentStatusRequestValidator : AbstractValidator<UpdateIncidentStatusRequest>
    {
        public UpdateIncidentStatusRequestValidator()
        {
            // As with the other incident requests, an empty Guid fails both NotEmpty and NotEqual.
            RuleFor(req => req.IncidentId)
                .NotEmpty()
                 .NotEqual(Guid.Empty)
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Id");
            // IsInEnum fails any number that is not a declared IncidentStatusEnum member, for
            // example a value cast from an out-of-range integer.
            RuleFor(req => req.Status)
                .IsInEnum()
                .WithMessage("{PropertyName} is required.")
                .WithName("Status");
        }
    }
}
