using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class UpdatePolicyUserRequest : BaseRequestWithValidation
{
    /// <summary>
    /// Gets or sets a PolicyId
    /// </summary>
    public Guid PolicyId { get; set; }

    /// <summary>
    /// A collection of user IDs associated with the policy.
    /// </summary>
    /// <value>Array of user's Ids</value>
    public ICollection<Guid> UserIdList { get; set; } = [];

    /// <summary>
    /// Gets or Sets ReviewedAt
    /// </summary>
    public DateTime ReviewedAt { get; set; }

    /// <summary>
    /// Gets or sets Status of the policy
    /// </summary>
    public PolicyStatus Status { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdatePolicyUserRequestValidator().ValidateAsync(this);
    }
}

public class UpdatePolicyUserRequestValidator : AbstractValidator<UpdatePolicyUserRequest>
{
    public UpdatePolicyUserRequestValidator()
    {
        RuleFor(x => x.PolicyId).NotEmpty().WithMessage("Policy Category ID is required.");
        // The list defaults to empty, so leaving it out fails this rule. Duplicate IDs are not
        // rejected.
        RuleFor(x => x.UserIdList).NotEmpty().WithMessage("UserIdList is required.");
        // DateTime.UtcNow is read when the validator is built, once per ValidateAsync call. The
        // comparison ignores DateTime.Kind, so a local time is compared as if it were UTC.
        RuleFor(x => x.ReviewedAt)
                .NotEmpty().WithMessage("ReviewedAt is required.")
                .Must(BeValidDateTime).WithMessage("ReviewedAt must be a valid date and time.")
                .LessThanOrEqualTo(DateTime.UtcNow).WithMessage("ReviewedAt cannot be in the future.");
    }

    private bool BeValidDateTime(DateTime dateTime)
    {
        return dateTime != DateTime.MinValue;
    }
}
