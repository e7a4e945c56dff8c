using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

/// <summary>
/// Updates the sender and provider sides of one policy signature. ValidateAsync builds a new
/// validator on each call. Every field except PolicySignatureType is required.
/// </summary>
public class UpdatePolicySignatureRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }

    public Guid PolicyId { get; set; }
    public PolicySignatureTypeEnum PolicySignatureType { get; set; }

    public string SenderCompany { get; set; }
    public string SenderName { get; set; }
    public DateTime SentAt { get; set; }
    public Guid SenderSignatureId { get; set; }

    public string ProviderCompany { get; set; }
    public string ProviderName { get; set; }
    public DateTime ProvidedAt { get; set; }
    public Guid ProviderSignatureId { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdatePolicySignatureRequestValidator().ValidateAsync(this);
    }
}

public class UpdatePolicySignatureRequestValidator : AbstractValidator<UpdatePolicySignatureRequest>
{
    public UpdatePolicySignatureRequestValidator()
    {
        // Each rule is checked on its own, so a request with only Id and PolicyId set reports
        // eight errors, one per missing field.
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Policy signature ID is required.");

        RuleFor(x => x.PolicyId)
            .NotEmpty().WithMessage("Policy ID is required.");

        RuleFor(x => x.SenderCompany)
            .NotEmpty().WithMessage("Sender company is required.");

        RuleFor(x => x.SenderName)
            .NotEmpty().WithMessage("Sender name is required.");

        // NotEmpty on a DateTime rejects only default(DateTime), that is DateTime.MinValue; any
        // other date passes, future dates too.
        RuleFor(x => x.SentAt)
            .NotEmpty().WithMessage("Sent date is required.");

        RuleFor(x => x.SenderSignatureId)
            .NotEmpty().WithMessage("Sender signature ID is required.");

        RuleFor(x => x.ProviderCompany)
            .NotEmpty().WithMessage("Provider company is required.");

        RuleFor(x => x.ProviderName)
            .NotEmpty().WithMessage("Provider name is required.");

        // Like SentAt, only DateTime.MinValue fails; nothing checks ProvidedAt against SentAt.
        RuleFor(x => x.ProvidedAt)
            .NotEmpty().WithMessage("Provided date is required.");

        RuleFor(x => x.ProviderSignatureId)
            .NotEmpty().WithMessage("Provider signature ID is required.");
    }
}
