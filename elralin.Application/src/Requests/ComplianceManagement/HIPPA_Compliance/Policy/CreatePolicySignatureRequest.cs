/*
 * Holds sender and provider details for a policy signature, and validates only that PolicyId is
 * set. Every other field, including both signature IDs, the type and both timestamps, is accepted
 * as given.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;
using System;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class CreatePolicySignatureRequest:BaseRequestWithValidation
{
    public Guid PolicyId { get; set; }
    public string? SenderCompany { get; set; }
    public string? SenderName { get; set; }
    public PolicySignatureTypeEnum PolicySignatureType { get; set; }
    /// <summary>
    /// No rule checks this, so a value left unset stays DateTime.MinValue.
    /// </summary>
    public DateTime SentAt { get; set; }
    /// <summary>
    /// Guid.Empty is not rejected here or for ProviderSignatureId.
    /// </summary>
    public Guid SenderSignatureId { get; set; }
    public string? ProviderCompany { get; set; }
    public string? ProviderName { get; set; }
    public DateTime ProvidedAt { get; set; }
    public Guid ProviderSignatureId { get; set; }
    public override async Task ValidateAsync()
    {
        ValidationResult = await new CreatePolicySignatureRequestValidator().ValidateAsync(this);
    }
}
public class CreatePolicySignatureRequestValidator : AbstractValidator<CreatePolicySignatureRequest>
{
    public CreatePolicySignatureRequestValidator()
    {
        // Guid.Empty is the only value rejected.
        RuleFor(x => x.PolicyId)
            .NotEmpty().WithMessage("Policy ID is required.");
    }
}
