/*
 * Carries a role id and the permission ids to set for it, validated through LazyValidator into
 * ValidationResult. UpdatePermissionRequestValidator checks the role id and the list itself.
 * RuleForEach then hands every entry to UpdatePermissionListRequestValidator, which applies the
 * same GUID rule to each permission id.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.PermissionRequests;

public class UpdatePermissionsRequest : BaseRequestWithValidation
{
    public string RoleId { get; set; }
    public ICollection<UpdatePermissionListRequest> Permissions { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdatePermissionRequestValidator>(this);
    }
}

public class UpdatePermissionListRequest
{
    public string PermissionId { get; set; }
}


public class UpdatePermissionRequestValidator : AbstractValidator<UpdatePermissionsRequest>
{
    public UpdatePermissionRequestValidator()
    {
        RuleFor(req => req.RoleId)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .Must(id => Guid.TryParse(id, out Guid guid) && guid != Guid.Empty) 
            .WithMessage("{PropertyName} must be a valid non-empty GUID.")
            .WithName("role id");

        // A null list fails both NotNull and the Must, so it can report two errors unless
        // cascading stops at the first; an empty list fails only the Must.
        RuleFor(req => req.Permissions)
            .NotNull().WithMessage("The {PropertyName} must be provided.")
            .Must(p => p != null && p.Count > 0)
            .WithMessage("At least one {PropertyName} must be provided.")
            .WithName("permissions");

        // Entries are checked one by one, and their errors carry the item's index in the property
        // path.
        RuleForEach(req => req.Permissions).SetValidator(new UpdatePermissionListRequestValidator());
    }
}

public class UpdatePermissionListRequestValidator : AbstractValidator<UpdatePermissionListRequest>
{
    public UpdatePermissionListRequestValidator()
    {
        RuleFor(x => x.PermissionId)
            .NotEmpty()
            .Must(id => Guid.TryParse(id, out Guid guid) && guid != Guid.Empty)
            .WithMessage("Permission ID must be a valid non-empty GUID.");
    }
}
