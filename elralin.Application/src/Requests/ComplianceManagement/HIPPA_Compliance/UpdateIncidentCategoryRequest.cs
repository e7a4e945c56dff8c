/*
 * Carries the new name and assignee type of an incident category. It validates that the ID and the
 * name are set and that the assignee type is a defined member.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

public class UpdateIncidentCategoryRequest:BaseRequestWithValidation
{
    public Guid Id { get; set; }

    public string Category { get; set; }

    public TrainingAssigneeTypeEnum AssigneeType { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdateIncidentCategoryRequestValidator().ValidateAsync(this);
    }
}

public class UpdateIncidentCategoryRequestValidator : AbstractValidator<UpdateIncidentCategoryRequest>
{
    public UpdateIncidentCategoryRequestValidator()
    {
        // Fails only for Guid.Empty.
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Incident Category ID is required.");

        RuleFor(x => x.Category)
            .NotEmpty().WithMessage("Category is required.");

        // IsInEnum rejects numeric values with no matching TrainingAssigneeTypeEnum member, such
        // as an out-of-range integer cast to the enum.
        RuleFor(x => x.AssigneeType)
            .IsInEnum().WithMessage("Invalid assignee type.");
    }
}
