/*
 * Carries the uploaded image for a certificate logo update. Awaiting ValidateAsync runs the
 * validator below through LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.CertificateRequests
{
    public class CertificateLogoUpdateRequest : BaseRequestWithValidation
    {
        public IFormFile File { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<CertificateFileUpdateRequestValidator>(this);
        }
    }

    public class CertificateFileUpdateRequestValidator : AbstractValidator<CertificateLogoUpdateRequest>
    {
        public CertificateFileUpdateRequestValidator()
        {
            // A missing file fails NotEmpty, and WithName makes the message read "image is
            // required."
            RuleFor(x => x.File)
                .NotEmpty().WithMessage("{PropertyName} is required.").WithName("image");
        }
    }
}
