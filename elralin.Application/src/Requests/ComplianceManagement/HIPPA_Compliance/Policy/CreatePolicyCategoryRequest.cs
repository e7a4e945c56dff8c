/*
 * Carries the category text for a new policy category and validates it with FluentValidation. The
 * outcome lands in the inherited ValidationResult only after ValidateAsync completes.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class CreatePolicyCategoryRequest:BaseRequestWithValidation
{
    public string Category { get; set; }
    public override async  Task ValidateAsync()
    {
        ValidationResult = await new CreatePolicyCategoryRequestValidator().ValidateAsync(this);
    }
}
public class CreatePolicyCategoryRequestValidator : AbstractValidator<CreatePolicyCategoryRequest>
{
    public CreatePolicyCategoryRequestValidator()
    {
        // WithName sets the label, so null, empty or whitespace-only text yields "category is
        // required."
        RuleFor(x => x.Category)
        .NotEmpty().WithMessage("{PropertyName} is required.")
        .WithName("category");
    }
    
}
