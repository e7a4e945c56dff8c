/*
 * Describes a HIPAA document for a service provider, whose content comes from one source: an
 * uploaded file, a URL or a text note. ValidateAsync runs the validator below and stores its
 * result. That validator requires the provider, both enums, the effective date and the field that
 * matches the chosen source.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Messages;
using System;
using System.Threading.Tasks;
using elralin.Shared.Enums;

namespace elralin.Application.Requests
{
    public class CreateHipaaDocumentationRequest : BaseRequestWithValidation
    {
        public Guid ServiceProviderId { get; set; }

        public HipaaDocumentTypeEnum DocumentType { get; set; }

        public HipaaSourceTypeEnum SourceType { get; set; }

        public IFormFile? File { get; set; }

        public string? UrlLink { get; set; }

        public string? TextNote { get; set; }

        public string? Summary { get; set; }

        public DateTime? EffectiveDate { get; set; }

        public DateTime? NextReviewDate { get; set; }

        public string? InternalNotes { get; set; }


        /// <summary>
        /// Creates a new validator on each call and keeps the result in the inherited
        /// ValidationResult.
        /// </summary>
        public override async Task ValidateAsync()
        {
            var validator = new CreateHipaaDocumentationRequestValidator();
            var result = await validator.ValidateAsync(this, CancellationToken.None);
            ValidationResult = result;
        }
    }

    public class CreateHipaaDocumentationRequestValidator : AbstractValidator<CreateHipaaDocumentationRequest>
    {
        public CreateHipaaDocumentationRequestValidator()
        {
            RuleFor(x => x.ServiceProviderId)
                .NotEmpty()
                .WithMessage("Service Provider ID is required.");

            // IsInEnum rejects numeric values that are not defined members, such as a cast 99, but
            // it does not by itself reject a defined default value.
            RuleFor(x => x.DocumentType)
                .IsInEnum()
                .WithMessage("Document Type is required.");

            RuleFor(x => x.SourceType)
                .IsInEnum()
                .WithMessage("Source Type is required.");

            // Conditional validation based on SourceType
            RuleFor(x => x.File)
                .NotNull()
                .When(x => x.SourceType == HipaaSourceTypeEnum.UploadedFile)
                .WithMessage("File is required when Source Type is Uploaded File.");

            // Only the field tied to the chosen SourceType is required. With UrlLink selected, an
            // empty link fails even if a file is attached, while File and TextNote go unchecked.
            RuleFor(x => x.UrlLink)
                .NotEmpty()
                .When(x => x.SourceType == HipaaSourceTypeEnum.UrlLink)
                .WithMessage("URL Link is required when Source Type is URL Link.");

            RuleFor(x => x.TextNote)
                .NotEmpty()
                .When(x => x.SourceType == HipaaSourceTypeEnum.TextNoteOnly)
                .WithMessage("Text Note is required when Source Type is Text Note Only.");

            // EffectiveDate is always required, whereas NextReviewDate, Summary and InternalNotes
            // are optional.
            RuleFor(x => x.EffectiveDate)
                .NotNull()
                .WithMessage("Effective Date is required.");
        }
    }
}
