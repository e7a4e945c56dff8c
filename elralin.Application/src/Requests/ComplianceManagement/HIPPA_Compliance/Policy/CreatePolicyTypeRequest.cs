/*
 * Carries the text of a new policy type and requires it to be non-blank before it is accepted.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class CreatePolicyTypeRequest:BaseRequestWithValidation
{
    public string Type { get; set; }
    public override async  Task ValidateAsync()
    {
        ValidationResult = await new CreatePolicyTypeRequestValidator().ValidateAsync(this);
    }
}
public class CreatePolicyTypeRequestValidator : AbstractValidator<CreatePolicyTypeRequest>
{
    public CreatePolicyTypeRequestValidator()
    {
        // Because of WithName, a null or blank value yields the message "type is required."
        RuleFor(x => x.Type)
           .NotEmpty().WithMessage("{PropertyName} is required.")
           .WithName("type");
    }
}
