using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.OrganizationChartRequests
{
    /// <summary>
    /// Request to set or update the CEO (top-level/unassigned user).
    /// This designates who is the CEO in the organization chart.
    /// </summary>
    public class SetCeoRequest : BaseRequestWithValidation
    {
        /// <summary>
        /// No check is made here that this user exists or differs from the current CEO.
        /// </summary>
        public Guid CeoUserId { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<SetCeoRequestValidator>(this);
        }
    }

    public class SetCeoRequestValidator : AbstractValidator<SetCeoRequest>
    {
        public SetCeoRequestValidator()
        {
            // Guid.Empty trips both NotEmpty and the Must check, so two messages are produced.
            RuleFor(req => req.CeoUserId)
                .NotEmpty()
                .WithMessage("CEO User ID is required.")
                .Must(id => id != Guid.Empty)
                .WithMessage("CEO User ID must be a valid non-empty GUID.");
        }
    }
}
