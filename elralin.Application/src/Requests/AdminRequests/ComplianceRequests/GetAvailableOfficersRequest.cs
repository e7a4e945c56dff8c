/*
 * Holds an optional compliance role id and validates it on demand: ValidateAsync runs
 * GetAvailableOfficersRequestValidator through LazyValidator and stores the outcome in the
 * inherited ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.ComplianceRequests;

public class GetAvailableOfficersRequest : BaseRequestWithValidation
{
    public Guid? ComplianceRoleId { get; set; }

    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<GetAvailableOfficersRequestValidator>(this);
    }
}

public class GetAvailableOfficersRequestValidator : AbstractValidator<GetAvailableOfficersRequest>
{
    public GetAvailableOfficersRequestValidator()
    {
        // A null id passes, so leaving it out is allowed; only a supplied Guid.Empty fails with
        // this message.
        RuleFor(req => req.ComplianceRoleId)
            .Must(roleId => !roleId.HasValue || roleId.Value != Guid.Empty)
            .WithMessage("Compliance role ID cannot be empty if provided.")
            .WithName("compliance role id");
    }
}
