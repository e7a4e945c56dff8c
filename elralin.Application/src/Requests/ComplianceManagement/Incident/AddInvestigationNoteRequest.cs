/*
 * Carries a note to add to an incident's investigation. Awaiting ValidateAsync runs the validator
 * below through LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class AddInvestigationNoteRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public string Note { get; set; }
        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<AddInvestigationNoteRequestValidator>(this);
        }
    }

    public class AddInvestigationNoteRequestValidator : AbstractValidator<AddInvestigationNoteRequest>
    {
        public AddInvestigationNoteRequestValidator()
        {
            // An empty Guid fails both NotEmpty and NotEqual. WithMessage customises only the
            // NotEqual message, while WithName applies to the whole rule.
            RuleFor(req => req.IncidentId)
                .NotEmpty()
                .NotEqual(Guid.Empty)
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Id");

            // A two-character note such as "ok" fails MinimumLength(3), and null or blank text
            // fails NotEmpty.
            RuleFor(req => req.Note)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .MinimumLength(3).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("Note");
        }
    }
}
