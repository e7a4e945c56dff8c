/*
 * Carries an incident category name and an assignee type, checked by a new validator whose result
 * ValidateAsync stores in ValidationResult.
 */
using FluentValidation;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public class CreateIncidentCategoryRequest : BaseRequestWithValidation
    {
        public string Category { get; set; }
        public TrainingAssigneeTypeEnum AssigneeType { get; set; }

        public override async Task ValidateAsync()
        {
            var validator = new CreateIncidentCategoryRequestValidator();
            var val = await validator.ValidateAsync(this);

            ValidationResult = val;
        }
    }

    public class CreateIncidentCategoryRequestValidator : AbstractValidator<CreateIncidentCategoryRequest>
    {
        public CreateIncidentCategoryRequestValidator()
        {
            // With WithName the message reads "category is required."; null, empty or
            // whitespace-only text fails.
            RuleFor(x => x.Category).NotEmpty().WithMessage("{PropertyName} is required.").WithName("category");
            // Rejects integers outside the values declared in TrainingAssigneeTypeEnum, such as an
            // unmapped number cast to the enum.
            RuleFor(x => x.AssigneeType).IsInEnum().WithMessage("Invalid assignee type.");
        }
    }

}
