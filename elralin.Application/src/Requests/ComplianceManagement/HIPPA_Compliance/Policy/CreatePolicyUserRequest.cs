/*
 * Carries the assignment of one policy to assignees of a single AssigneeType, and validates only
 * that PolicyId is non-empty.
 */
using FluentValidation;
using FluentValidation.Results;
using Newtonsoft.Json;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;
using System;
using System.Collections.Generic;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class CreatePolicyUserRequest:BaseRequestWithValidation
{
    /// <summary>
    /// Newtonsoft.Json skips these three lists when serializing or deserializing, so they start as
    /// empty lists and are filled only in code.
    /// </summary>
    [JsonIgnore]
    public ICollection<Guid> UserIds { get; set; } = new List<Guid>();
    [JsonIgnore]
    public ICollection<Guid> TeamIds { get; set; } = new List<Guid>();
    [JsonIgnore]
    public ICollection<Guid> DepartmentIds { get; set; } = new List<Guid>();
    /// <summary>
    /// There is no initializer, so Assignees stays null when the payload omits it, and no rule
    /// checks it.
    /// </summary>
    public ICollection<PolicyAssigneesRequest> Assignees { get;set; }
    public PolicyAssigneeTypeEnum AssigneeType { get; set; }
    public Guid PolicyId { get; set; }
    public override async Task ValidateAsync()
    {
        ValidationResult = await new CreatePolicyUserRequestValidator().ValidateAsync(this);
    }
}
public class CreatePolicyUserRequestValidator : AbstractValidator<CreatePolicyUserRequest>
{
    public CreatePolicyUserRequestValidator()
    {

        RuleFor(x => x.PolicyId)
   .NotEmpty().WithMessage("Policy Category ID is required.");
    }
}
/// <summary>
/// Wraps one assignee ID; no rule rejects a Guid.Empty entry.
/// </summary>
public class PolicyAssigneesRequest
{
    public Guid AssigneeId {  get; set; }
}
