/*
 * Starts a vendor assessment from a token and an optional template ID; ValidateAsync stores the
 * result of the validator below, which checks only the token.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public class StartVendorAssessmentRequest : BaseRequestWithValidation
{
    public string Token { get; set; }
    /// <summary>
    /// Not validated, so null is accepted here.
    /// </summary>
    public Guid? TemplateId { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<StartVendorAssessmentRequestValidator>(this);
    }
}

public class StartVendorAssessmentRequestValidator : AbstractValidator<StartVendorAssessmentRequest>
{
    public StartVendorAssessmentRequestValidator()
    {
        // Rejects a null, empty or whitespace-only token.
        RuleFor(x => x.Token).NotEmpty().WithMessage("Token is required.");
    }
}
