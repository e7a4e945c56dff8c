/*
 * Holds the template ID for a new assessment instance; ValidateAsync runs the validator below
 * through LazyValidator and stores the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public class CreateAssessmentInstanceRequest : BaseRequestWithValidation
{
    public Guid TemplateId { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<CreateAssessmentInstanceRequestValidator>(this);
    }
}

public class CreateAssessmentInstanceRequestValidator : AbstractValidator<CreateAssessmentInstanceRequest>
{
    public CreateAssessmentInstanceRequestValidator()
    {
        // NotEmpty on a Guid fails only for Guid.Empty, which is the value left when no ID is
        // supplied.
        RuleFor(x => x.TemplateId).NotEmpty().WithMessage("Template ID is required.");
    }
}
