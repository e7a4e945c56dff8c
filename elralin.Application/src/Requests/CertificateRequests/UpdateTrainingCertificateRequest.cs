/*
 * Carries certificate settings for one training, identified by TrainingId. These are the title
 * texts, two colors, a watermark flag, an optional SignatureId, and an expiration given as whole
 * days with its own enable flag. Unlike the new-certificate request, it carries no file.
 * ValidateAsync runs UpdateTrainingCertificateRequestValidator through LazyValidator and keeps the
 * outcome in ValidationResult.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;
using System;
using System.Threading.Tasks;

namespace elralin.Application.Requests.CertificateRequests;

public class UpdateTrainingCertificateRequest : BaseRequestWithValidation
{
    public Guid TrainingId { get; set; }
    public string Title { get; set; }
    public string SubTitle { get; set; }
    public string Description { get; set; }
    public int ExpirationInDays { get; set; }

    public string PrimaryColor { get; set; }
    public string SecondaryColor { get; set; }

    public bool HasWatermark { get; set; }

    public Guid? SignatureId { get; set; }

    public bool IsCertExpirationEnabled { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateTrainingCertificateRequestValidator>(this);
    }
}

public class UpdateTrainingCertificateRequestValidator : AbstractValidator<UpdateTrainingCertificateRequest>
{
}
