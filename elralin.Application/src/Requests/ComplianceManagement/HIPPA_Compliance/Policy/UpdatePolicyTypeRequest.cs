/*
 * Renames a policy type by ID; ValidateAsync creates a new validator on each call.
 */
using FluentValidation;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class UpdatePolicyTypeRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public string Type { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdatePolicyTypeRequestValidator().ValidateAsync(this);
    }
}

public class UpdatePolicyTypeRequestValidator : AbstractValidator<UpdatePolicyTypeRequest>
{
    public UpdatePolicyTypeRequestValidator()
    {
        RuleFor(x => x.Id).NotEmpty().WithMessage("Policy Type ID is required.");
        // Rejects null, empty or whitespace-only type names.
        RuleFor(x => x.Type).NotEmpty().WithMessage("Type is required.");
    }
}
