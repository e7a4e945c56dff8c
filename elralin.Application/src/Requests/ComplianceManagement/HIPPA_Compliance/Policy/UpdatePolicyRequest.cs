/*
 * Updates a policy's details, optional document and signatures; ValidateAsync builds a new
 * validator each time and checks only the ID, name and category ID.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Domain.Dtos;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class UpdatePolicyRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }

    /// <summary>
    /// Declared nullable, yet the NotEmpty rule below rejects null, so a name is still required.
    /// </summary>
    public string? PolicyName { get; set; }

    public string? PolicyDetail { get; set; }

    public string? Progress { get; set; }

    public Guid PolicyCategoryId { get; set; }

    public IFormFile? PolicyDocument { get; set; }

    public ComplianceSignatureDto? SenderSignature { get; set; }

    public ComplianceSignatureDto? ProviderSignature { get; set; }

    public bool IsPublished { get; set; }

    /// <summary>
    /// Not validated; when absent it takes the enum's zero value.
    /// </summary>
    public PolicyTypes TypeId { get; set; }


    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdatePolicyRequestValidator().ValidateAsync(this);
    }
}

public class UpdatePolicyRequestValidator : AbstractValidator<UpdatePolicyRequest>
{
    public UpdatePolicyRequestValidator()
    {
        RuleFor(x => x.Id).NotEmpty().WithMessage("Policy ID is required.");
        // Rejects null, empty or whitespace-only names.
        RuleFor(x => x.PolicyName).NotEmpty().WithMessage("Policy name is required.");
        RuleFor(x => x.PolicyCategoryId).NotEmpty().WithMessage("Policy Category ID is required.");
    }
}
