/*
 * Carries a new certificate's title, its uploaded template file, and the X and Y positions of its
 * logo, placeholder and signature. Awaiting ValidateAsync runs the validator below through
 * LazyValidator and stores the outcome in ValidationResult. The validator checks the title and the
 * file, and checks that every position lies within 0 to 990.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.CertificateRequests
{
    public class CreateCertificateRequest : BaseRequestWithValidation
    {
        public string Title { get; set; }
        public IFormFile CertificateFile { get; set; }
     
        /// <summary>
        /// The six coordinates are plain doubles, so fractional values are accepted, and the
        /// validator range-checks each one separately.
        /// </summary>
        public double LogoPositionX { get; set; }
        public double LogoPositionY { get; set; }
        public double PlaceholderPositionX { get; set; }
        public double PlaceholderPositionY { get; set; }
        public double SignaturePositionX { get; set; }
        public double SignaturePositionY { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync <CreateCertificateRequestValidator>(this);
        }
    }

    public class CreateCertificateRequestValidator : AbstractValidator<CreateCertificateRequest>
    {
        public CreateCertificateRequestValidator()
        {
            // A one-letter title such as "A" passes NotEmpty but fails MinimumLength(2), reported
            // as "certificate title length must be at least 2 characters."
            RuleFor(x => x.Title)
               .NotEmpty().WithMessage("{PropertyName} is required.")
               .MinimumLength(2).WithMessage("{PropertyName} length must be at least {MinLength} characters.").WithName("certificate title");

            RuleFor(x => x.CertificateFile)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .WithName("certificate");

            // InclusiveBetween includes both bounds: 0 and 990 pass, while -1 or 990.5 fail with
            // the custom message; the same holds for the five rules below.
            RuleFor(x => x.LogoPositionX)
                .InclusiveBetween(0, 990)
                .WithMessage("Logo X position must be between 0 and 990.");

            RuleFor(x => x.LogoPositionY)
                .InclusiveBetween(0, 990)
                .WithMessage("Logo Y position must be between 0 and 990.");

            RuleFor(x => x.PlaceholderPositionX)
                .InclusiveBetween(0, 990)
                .WithMessage("Placeholder X position must be between 0 and 990.");

            RuleFor(x => x.PlaceholderPositionY)
                .InclusiveBetween(0, 990)
                .WithMessage("Placeholder Y position must be between 0 and 990.");

            RuleFor(x => x.SignaturePositionX)
                .InclusiveBetween(0, 990)
                .WithMessage("Signature X position must be between 0 and 990.");

            RuleFor(x => x.SignaturePositionY)
                .InclusiveBetween(0, 990)
                .WithMessage("Signature Y position must be between 0 and 990.");

        }
    }
}
