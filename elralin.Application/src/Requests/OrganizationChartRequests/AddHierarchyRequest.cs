/*
 * Carries a manager ID and the IDs of users who report to that manager. ValidateAsync runs
 * AddHierarchyRequestValidator on this instance and stores the outcome in the inherited
 * ValidationResult. The validator also rejects a list that contains the manager's own ID:
 * ManagerId A with ReportingUserIds [B, A] fails with "A user cannot report to themselves."
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.OrganizationChartRequests
{
    /// <summary>
    /// Request to add a user's position to the Smart Reporting Structure.
    /// </summary>
    public class AddHierarchyRequest : BaseRequestWithValidation
    {
        public Guid ManagerId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a request that never fills it fails the NotEmpty rule.
        /// </summary>
        public List<Guid> ReportingUserIds { get; set; } = new();

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<AddHierarchyRequestValidator>(this);
        }
    }

    public class AddHierarchyRequestValidator : AbstractValidator<AddHierarchyRequest>
    {
        public AddHierarchyRequestValidator()
        {
            // NotEmpty and the Must check both reject Guid.Empty, and each has its own message.
            RuleFor(req => req.ManagerId)
                .NotEmpty()
                .WithMessage("Manager (Reports To) User ID is required.")
                .Must(id => id != Guid.Empty)
                .WithMessage("Manager User ID must be a valid non-empty GUID.");

            RuleFor(req => req.ReportingUserIds)
                .NotEmpty()
                .WithMessage("At least one reporting user must be specified.")
                .Must(ids => ids != null && ids.Count > 0)
                .WithMessage("Reporting User IDs list cannot be empty.");

            // Checks every element on its own, so [B, Guid.Empty] fails even though the list
            // itself is non-empty.
            RuleForEach(req => req.ReportingUserIds)
                .Must(id => id != Guid.Empty)
                .WithMessage("Each Reporting User ID must be a valid non-empty GUID.");

            // Ensure user doesn't report to themselves
            RuleFor(req => req)
                .Must(req => req.ReportingUserIds == null || !req.ReportingUserIds.Contains(req.ManagerId))
                .WithMessage("A user cannot report to themselves.");
        }
    }
}
