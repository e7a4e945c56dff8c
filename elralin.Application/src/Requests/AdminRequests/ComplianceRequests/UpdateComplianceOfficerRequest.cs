/*
 * Carries the assignment of a primary and a secondary officer to one compliance role, either of
 * which may be null. ValidateAsync runs UpdateComplianceOfficerRequestValidator through
 * LazyValidator and writes the outcome to the inherited ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.ComplianceRequests;

public class UpdateComplianceOfficerRequest : BaseRequestWithValidation
{
    public Guid ComplianceRoleId { get; set; }
    public Guid? PrimaryOfficerId { get; set; }
    public Guid? SecondaryOfficerId { get; set; }
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateComplianceOfficerRequestValidator>(this);
    }
}

public class UpdateComplianceOfficerRequestValidator : AbstractValidator<UpdateComplianceOfficerRequest>
{
    public UpdateComplianceOfficerRequestValidator()
    {
        // A role id left at its default fails, since an unset Guid equals Guid.Empty.
        RuleFor(req => req.ComplianceRoleId)
            .NotEqual(Guid.Empty)
            .WithMessage("Compliance role ID is required.")
            .WithName("compliance role id");

        // This rule runs on the whole request and fails only when both officer ids are null; for
        // example, Primary set with Secondary null passes.
        RuleFor(req => req)
            .Must(req => req.PrimaryOfficerId.HasValue || req.SecondaryOfficerId.HasValue)
            .WithMessage("At least one officer (Primary or Secondary) must be assigned.")
            .WithName("officers");
    }
}
