/*
 * Carries certificate appearance settings: two color strings, a watermark flag, an optional
 * SignatureId and an uploaded signature file. ValidateAsync passes the request to LazyValidator
 * with UpdateNewCertificateRequestValidator and stores the result in ValidationResult.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;
using System;
using System.Threading.Tasks;

namespace elralin.Application.Requests.CertificateRequests;

public class UpdateNewCertificateRequest : BaseRequestWithValidation
{
    public string PrimaryColor { get; set; }
    public string SecondaryColor { get; set; }

    public bool HasWatermark { get; set; }

    public Guid? SignatureId { get; set; }
    public IFormFile Signature { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateNewCertificateRequestValidator>(this);
    }
}

public class UpdateNewCertificateRequestValidator : AbstractValidator<UpdateNewCertificateRequest>
{
}
