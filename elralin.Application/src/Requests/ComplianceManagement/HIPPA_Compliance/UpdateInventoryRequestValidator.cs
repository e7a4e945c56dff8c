/*
 * Checks an UpdateInventoryRequest for a non-empty Id and Name, and for a well-formed Email when
 * one is given.
 */
using FluentValidation;
using FluentValidation.Validators;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

public class UpdateInventoryRequestValidator : AbstractValidator<UpdateInventoryRequest>
{
    public UpdateInventoryRequestValidator()
    {
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Inventory Id is required.");

        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Inventory name is required.");

        // A null, empty or whitespace-only Email skips the format check, so an absent address is
        // allowed.
        RuleFor(x => x.Email)
            .EmailAddress(EmailValidationMode.AspNetCoreCompatible)
            .When(x => !string.IsNullOrWhiteSpace(x.Email))
            .WithMessage("Invalid email format.");
    }
}
