/*
 * Carries an incident ID, a new investigator's user ID and a reason. ValidateAsync runs
 * ReassignIncidentRequestValidator on this instance and stores the outcome in the inherited
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class ReassignIncidentRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public Guid NewInvestigatorUserId { get; set; }
        /// <summary>
        /// No rule covers Reason, so null or empty passes despite the null! initialiser.
        /// </summary>
        public string Reason { get; set; } = null!;

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<ReassignIncidentRequestValidator>(this);
        }
    }

    public class ReassignIncidentRequestValidator : AbstractValidator<ReassignIncidentRequest>
    {
        public ReassignIncidentRequestValidator()
        {
            // NotEmpty and NotEqual(Guid.Empty) both reject the empty GUID. WithMessage attaches
            // only to NotEqual, so NotEmpty reports FluentValidation's default text.
            RuleFor(req => req.IncidentId)
                .NotEmpty()
                .NotEqual(Guid.Empty)
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Id");

            RuleFor(req => req.NewInvestigatorUserId)
                .NotEmpty()
                .NotEqual(Guid.Empty)
                .WithMessage("{PropertyName} is required.")
                .WithName("New Investigator User Id");
        }
    }
}
