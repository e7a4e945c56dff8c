/*
 * Checks the fields of an incident update: a non-empty id, declared enum values for type and
 * category, a set date, a title of at least two characters and a non-empty detail. The file
 * collections are not checked.
 */
using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class UpdateIncidentRequestValidator : AbstractValidator<UpdateIncidentRequest>
    {
        public UpdateIncidentRequestValidator()
        {
            RuleFor(req => req.Id)
                .NotEmpty()
                .WithMessage("{PropertyName} must be a valid GUID.")
                .NotEqual(Guid.Empty)
                .WithMessage("{PropertyName} must be a valid GUID.")
                .WithName("Id");

            // IsInEnum fails for undeclared numeric values, which the message reports as missing.
            RuleFor(req => req.IncidentType)
                .IsInEnum()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Type");

            // NotEmpty on a DateTime fails only for default(DateTime), the value left when no date
            // is bound.
            RuleFor(req => req.DateOfIncident)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Date of Incident");

            // Null, empty or all-whitespace titles fail NotEmpty; "A" passes it but fails
            // MinimumLength, whose {MinLength} placeholder becomes 2.
            RuleFor(req => req.Title)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("Title");

            RuleFor(req => req.Category)
                .IsInEnum()
                .WithMessage("{PropertyName} is required.")
                .WithName("Category");

            // A whitespace-only detail fails, as NotEmpty treats it as empty.
            RuleFor(req => req.IncidentDetail)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Detail");
        }
    }
}
