/*
 * Holds a new vendor assessment upload and validates it the same way as the update request, but
 * requires a file and has no assessment id. ValidateAsync must be awaited before ValidationResult
 * holds the outcome.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests;

public class UploadVendorAssessmentRequest : BaseRequestWithValidation
{
    public Guid ServiceProviderId { get; set; }
    public IFormFile File { get; set; }
    public ServiceProviderRiskLevelEnum ManualRiskLevel { get; set; }

    public override async Task ValidateAsync()
    {
        var result = await new UploadVendorAssessmentRequestValidator().ValidateAsync(this);
        ValidationResult = result;
    }
}

public class UploadVendorAssessmentRequestValidator : AbstractValidator<UploadVendorAssessmentRequest>
{
    public UploadVendorAssessmentRequestValidator()
    {
        RuleFor(x => x.ServiceProviderId)
            .NotEmpty()
            .WithMessage("Service Provider ID is required.")
            .WithName(nameof(UploadVendorAssessmentRequest.ServiceProviderId));

        // NotNull only checks that a file is present, so a zero-length upload still passes.
        RuleFor(x => x.File)
            .NotNull()
            .WithMessage("File is required.")
            .WithName(nameof(UploadVendorAssessmentRequest.File));

        // IsInEnum fails for any number cast to the enum that matches no defined member.
        RuleFor(x => x.ManualRiskLevel)
            .IsInEnum()
            .WithMessage("Manual Risk Level is required.")
            .WithName(nameof(UploadVendorAssessmentRequest.ManualRiskLevel));
    }
}
