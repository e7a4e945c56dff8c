/*
 * Carries a role Guid and a target status value. ValidateAsync hands the instance to the validator
 * below through LazyValidator and stores the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class UpdateRoleStatusRequest : BaseRequestWithValidation
{
    public Guid RoleId { get; set; }
    public RoleStatusEnum Status { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateRoleStatusRequestValidator>(this);
    }
}

public class UpdateRoleStatusRequestValidator : AbstractValidator<UpdateRoleStatusRequest>
{
    public UpdateRoleStatusRequestValidator()
    {

    }
}
