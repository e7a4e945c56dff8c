/*
 * Holds the input for creating a policy, including an optional uploaded document and two optional
 * signature DTOs, and validates it through CreatePolicyRequestValidator. Only the policy name and
 * the category ID are checked; every other field is accepted as given.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Http;
using elralin.Domain.Dtos;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;
using System;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class CreatePolicyRequest: BaseRequestWithValidation
{
    public string PolicyName { get; set; }
    public string? PolicyDetail { get; set; }
    public string? Progress { get; set; }
    public Guid PolicyCategoryId { get; set; }
    public IFormFile? PolicyDocument { get; set; }
    public bool IsPublished { get; set; }
    public PolicyTypes TypeId { get; set; }
    public ComplianceSignatureDto? SenderSignature { get; set; }
    public ComplianceSignatureDto? ProviderSignature { get; set; }
    /// <summary>
    /// A new validator is built on each call, and ValidationResult is set only when this completes,
    /// so callers should read it afterwards.
    /// </summary>
    public override async  Task ValidateAsync()
    {
        ValidationResult=await new CreatePolicyRequestValidator().ValidateAsync(this);
    }
}
public class CreatePolicyRequestValidator : AbstractValidator<CreatePolicyRequest>
{
    public CreatePolicyRequestValidator()
    {
        RuleFor(x => x.PolicyName)
     .NotEmpty().WithMessage("{PropertyName} is required.")
     .WithName("policyName");

        // NotEmpty on a Guid fails only for Guid.Empty, so any other value passes and is not
        // looked up here.
        RuleFor(x => x.PolicyCategoryId)
   .NotEmpty().WithMessage("Policy Category ID is required.");
    }
    
}
