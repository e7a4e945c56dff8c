/*
 * Renames a policy category by ID; ValidateAsync creates a new validator on each call rather than
 * using LazyValidator.
 */
using FluentValidation;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class UpdatePolicyCategoryRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public string Category { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdatePolicyCategoryRequestValidator().ValidateAsync(this);
    }
}

public class UpdatePolicyCategoryRequestValidator : AbstractValidator<UpdatePolicyCategoryRequest>
{
    public UpdatePolicyCategoryRequestValidator()
    {
        RuleFor(x => x.Id).NotEmpty().WithMessage("Policy Category ID is required.");
        // Rejects null, empty or whitespace-only names.
        RuleFor(x => x.Category).NotEmpty().WithMessage("Category is required.");
    }
}
