/*
 * Carries the id of the signature chosen for a certificate. Awaiting ValidateAsync runs the
 * validator below through LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.CertificateRequests
{
    public class CertificateSignatureUpdateRequest : BaseRequestWithValidation
    {
        public Guid SignatureId { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<CertificateSignatureUpdateRequestValidator>(this);
        }
    }

    public class CertificateSignatureUpdateRequestValidator : AbstractValidator<CertificateSignatureUpdateRequest>
    {
        public CertificateSignatureUpdateRequestValidator()
        {
            // For a Guid, NotEmpty rejects Guid.Empty, so an unset id gives "signature is
            // required."
            RuleFor(x => x.SignatureId)
                .NotEmpty().WithMessage("{PropertyName} is required.").WithName("signature");
        }
    }
}
