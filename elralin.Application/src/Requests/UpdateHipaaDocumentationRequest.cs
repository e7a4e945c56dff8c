/*
 * Carries an edit to one HIPAA documentation record and checks it with FluentValidation. The
 * source type decides which content field must be filled: a URL link for the link source, or a
 * text note for the text-note source. Summary, next review date, internal notes and status have no
 * rules. ValidateAsync runs the validator and stores its result in ValidationResult for the caller
 * to inspect instead of throwing.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public class UpdateHipaaDocumentationRequest : BaseRequestWithValidation
    {
        public Guid Id { get; set; }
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
        public HipaaDocumentStatusEnum Status { get; set; }

        /// <summary>
        /// Builds a fresh validator on each call and assigns the whole result, so failures from an
        /// earlier call are replaced rather than merged.
        /// </summary>
        public override async Task ValidateAsync()
        {
            var validator = new UpdateHipaaDocumentationRequestValidator();
            var result = await validator.ValidateAsync(this);
            ValidationResult = result;
        }
    }

    public class UpdateHipaaDocumentationRequestValidator : AbstractValidator<UpdateHipaaDocumentationRequest>
    {
        public UpdateHipaaDocumentationRequestValidator()
        {
            // NotEmpty on a Guid fails for Guid.Empty, which is the value this property keeps when
            // the request leaves it out.
            RuleFor(x => x.Id)
                .NotEmpty().WithMessage("ID is required.");

            RuleFor(x => x.ServiceProviderId)
                .NotEmpty().WithMessage("Service Provider ID is required.");

            // IsInEnum fails only for numbers that match no defined member of the enum, for
            // example an unknown integer cast to the enum type.
            RuleFor(x => x.DocumentType)
                .IsInEnum().WithMessage("Document Type is required.");

            RuleFor(x => x.SourceType)
                .IsInEnum().WithMessage("Source Type is required.");

            RuleFor(x => x.File)
                .NotNull()
                .When(x => x.SourceType == HipaaSourceTypeEnum.UploadedFile && x.File != null)
                .WithMessage("File is required when Source Type is Uploaded File.");

            // This rule is checked only for the UrlLink source. NotEmpty rejects null, empty and
            // whitespace-only strings, and the text-note rule below works the same way.
            RuleFor(x => x.UrlLink)
                .NotEmpty()
                .When(x => x.SourceType == HipaaSourceTypeEnum.UrlLink)
                .WithMessage("URL Link is required when Source Type is URL Link.");

            RuleFor(x => x.TextNote)
                .NotEmpty()
                .When(x => x.SourceType == HipaaSourceTypeEnum.TextNoteOnly)
                .WithMessage("Text Note is required when Source Type is Text Note Only.");

            RuleFor(x => x.EffectiveDate)
                .NotNull().WithMessage("Effective Date is required.");
        }
    }
}
