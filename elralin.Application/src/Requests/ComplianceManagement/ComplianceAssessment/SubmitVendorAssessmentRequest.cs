/*
 * Request body for a vendor's submitted assessment answers, with its FluentValidation rules.
 * ValidateAsync runs SubmitVendorAssessmentRequestValidator through LazyValidator and keeps the
 * outcome in ValidationResult for the caller to check.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

/// <summary>
/// A vendor's answers on the public route; the token names the instance and the service provider.
/// </summary>
public class SubmitVendorAssessmentRequest : BaseRequestWithValidation
{
    public string Token { get; set; }
    public Guid InstanceId { get; set; }
    public ICollection<AssessmentAnswerDto> Answers { get; set; }
    public bool IsCompleted { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<SubmitVendorAssessmentRequestValidator>(this);
    }
}

public class SubmitVendorAssessmentRequestValidator : AbstractValidator<SubmitVendorAssessmentRequest>
{
    public SubmitVendorAssessmentRequestValidator()
    {
        RuleFor(x => x.Token).NotEmpty().WithMessage("Token is required.");
        // NotEmpty on a Guid rejects Guid.Empty. On the Answers collection below it rejects both
        // null and zero items. IsCompleted has no rule.
        RuleFor(x => x.InstanceId).NotEmpty().WithMessage("Instance ID is required.");
        RuleFor(x => x.Answers).NotEmpty().WithMessage("At least one answer is required.");
    }
}
