/*
 * Carries one uploaded signature file and validates it through LazyValidator with
 * UploadSignatureRequestValidator.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.CertificateRequests;

public class UploadSignatureRequest : BaseRequestWithValidation
{
    public IFormFile Signature { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UploadSignatureRequestValidator>(this);
    }
}

public class UploadSignatureRequestValidator : AbstractValidator<UploadSignatureRequest>
{
    public UploadSignatureRequestValidator()
    {
        // For an IFormFile, NotEmpty rejects a null reference, so a request without an upload
        // fails with "Signature is required."
        RuleFor(x => x.Signature)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            ;
    }
}
