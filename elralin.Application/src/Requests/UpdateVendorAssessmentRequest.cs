/*
 * Holds an edit to a vendor assessment and checks it with FluentValidation. ValidateAsync builds a
 * new validator, runs it against this request and stores the outcome in ValidationResult, so that
 * property reflects current values only after ValidateAsync has been awaited.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests;

public class UpdateVendorAssessmentRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public Guid ServiceProviderId { get; set; }
    /// <summary>
    /// Optional here, unlike the upload request, so an update can change the risk level without
    /// sending a new file.
    /// </summary>
    public IFormFile? File { get; set; }
    public ServiceProviderRiskLevelEnum ManualRiskLevel { get; set; }

    public override async Task ValidateAsync()
    {
        var result = await new UpdateVendorAssessmentRequestValidator().ValidateAsync(this);
        ValidationResult = result;
    }
}

public class UpdateVendorAssessmentRequestValidator : AbstractValidator<UpdateVendorAssessmentRequest>
{
    public UpdateVendorAssessmentRequestValidator()
    {
        // NotEmpty on a Guid rejects Guid.Empty, which is the default when no id was bound.
        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("ID is required.")
            .WithName(nameof(UpdateVendorAssessmentRequest.Id));

        RuleFor(x => x.ServiceProviderId)
            .NotEmpty()
            .WithMessage("Service Provider ID is required.")
            .WithName(nameof(UpdateVendorAssessmentRequest.ServiceProviderId));

        RuleFor(x => x.ManualRiskLevel)
            .IsInEnum()
            .WithMessage("Manual Risk Level is required.")
            .WithName(nameof(UpdateVendorAssessmentRequest.ManualRiskLevel));
    }
}
