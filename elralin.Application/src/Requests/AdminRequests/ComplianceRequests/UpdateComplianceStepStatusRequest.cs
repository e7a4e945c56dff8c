/*
 * Carries a new status for one numbered compliance step and validates it through LazyValidator
 * with UpdateComplianceStepStatusRequestValidator, storing the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.ComplianceRequests;

public class UpdateComplianceStepStatusRequest : BaseRequestWithValidation
{
    public int StepNumber { get; set; }
    public ComplianceStepStatusEnum Status { get; set; }
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateComplianceStepStatusRequestValidator>(this);
    }
}

public class UpdateComplianceStepStatusRequestValidator : AbstractValidator<UpdateComplianceStepStatusRequest>
{
    public UpdateComplianceStepStatusRequestValidator()
    {
        // Both ends are included, so 1 and 9 pass while 0 and 10 fail; an unset StepNumber is 0
        // and fails.
        RuleFor(req => req.StepNumber)
            .InclusiveBetween(1, 9)
            .WithMessage("Step number must be between 1 and 9.")
            .WithName("step number");

        // IsInEnum rejects integers cast to the enum that match none of its declared members.
        RuleFor(req => req.Status)
            .IsInEnum()
            .WithMessage("Invalid status value.")
            .WithName("status");
    }
}
