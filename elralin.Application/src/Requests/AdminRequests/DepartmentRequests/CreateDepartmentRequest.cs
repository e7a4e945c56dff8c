/*
 * Carries a department name and team ids for creation; ValidateAsync runs
 * CreateDepartmentRequestValidator through LazyValidator and stores the outcome in
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.DepartmentRequests;

public class CreateDepartmentRequest : BaseRequestWithValidation
{
    public string Name { get; set; } = null!;
    public ICollection<Guid> TeamIds { get; set; } = null!;
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<CreateDepartmentRequestValidator>(this);
    }
}

public class CreateDepartmentRequestValidator : AbstractValidator<CreateDepartmentRequest>
{
    public CreateDepartmentRequestValidator()
    {
        // NotEmpty fails null, empty or whitespace-only names, and MinimumLength(2) then rejects a
        // one-character name such as "A"; TeamIds has no rule.
        RuleFor(req => req.Name)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .MinimumLength(2)
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("department name");
    }
}
