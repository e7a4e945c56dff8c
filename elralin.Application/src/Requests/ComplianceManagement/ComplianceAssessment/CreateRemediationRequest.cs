/*
 * Describes a remediation tied to one question of an assessment instance, with a category and an
 * optional risk weight; ValidateAsync stores the outcome of the validator below in
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public class CreateRemediationRequest : BaseRequestWithValidation
{
    public Guid InstanceId { get; set; }
    public Guid QuestionId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public ComplianceRemediationCategory Category { get; set; }
    /// <summary>
    /// Nullable and not validated, so it may stay null; Category is not validated either.
    /// </summary>
    public ComplianceRemediationRiskWeight? HhsRiskWeight { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<CreateRemediationRequestValidator>(this);
    }
}

public class CreateRemediationRequestValidator : AbstractValidator<CreateRemediationRequest>
{
    public CreateRemediationRequestValidator()
    {
        RuleFor(x => x.InstanceId).NotEmpty().WithMessage("Instance ID is required.");
        RuleFor(x => x.QuestionId).NotEmpty().WithMessage("Question ID is required.");
        // NotEmpty on strings rejects null, "" and whitespace-only text, so a Title of "   "
        // fails.
        RuleFor(x => x.Title).NotEmpty().WithMessage("Title is required.");
        RuleFor(x => x.Description).NotEmpty().WithMessage("Description is required.");
    }
}
