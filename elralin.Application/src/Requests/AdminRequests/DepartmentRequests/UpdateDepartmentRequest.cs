/*
 * Carries the editable fields of a department (a nullable Id, name, team ids and location ids) and
 * validates them through LazyValidator with UpdateDepartmentRequestValidator into
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.DepartmentRequests;

public class UpdateDepartmentRequest : BaseRequestWithValidation
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = null!;
    public ICollection<Guid> TeamIds { get; set; } = null!;
    public ICollection<Guid> LocationIds { get; set; } = null!;
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateDepartmentRequestValidator>(this);
    }
}

public class UpdateDepartmentRequestValidator : AbstractValidator<UpdateDepartmentRequest>
{
    public UpdateDepartmentRequestValidator()
    {
        // Only Name is checked: it must be non-blank and at least two characters long, while Id,
        // TeamIds and LocationIds pass whatever they hold, including null.
        RuleFor(req => req.Name)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .MinimumLength(2)
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("department name");
    }
}
