/*
 * Sets up breach notification deadlines for an incident from its discovery date, size
 * classification and exactly four notification settings. ValidateAsync runs
 * SetupBreachNotificationsRequestValidator through LazyValidator and stores the outcome in
 * ValidationResult. The validator checks the settings list as a whole and then checks each entry
 * on its own.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class SetupBreachNotificationsRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public DateTime DiscoveryDate { get; set; }
        public BreachSizeClassificationEnum BreachSizeClassification { get; set; }

        /// <summary>
        /// Starts as an empty list, so a request with no settings bound fails NotEmpty rather than
        /// carrying null.
        /// </summary>
        public List<BreachNotificationSettingRequest> NotificationSettings { get; set; } = new();

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<SetupBreachNotificationsRequestValidator>(this);
        }
    }

    public class SetupBreachNotificationsRequestValidator : AbstractValidator<SetupBreachNotificationsRequest>
    {
        public SetupBreachNotificationsRequestValidator()
        {
            RuleFor(x => x.IncidentId)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident ID");

            RuleFor(x => x.DiscoveryDate)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Discovery Date");

            RuleFor(x => x.BreachSizeClassification)
                .IsInEnum()
                .WithMessage("{PropertyName} must be a valid breach size classification.")
                .WithName("Breach Size Classification");

            // The list must hold exactly four entries: three or five fail the Must check, and an
            // empty list fails NotEmpty with the same message.
            RuleFor(x => x.NotificationSettings)
                .NotEmpty()
                .WithMessage("{PropertyName} must contain exactly 4 notification settings.")
                .Must(x => x != null && x.Count == 4)
                .WithMessage("{PropertyName} must contain exactly 4 notification settings.")
                .WithName("Notification Settings");

            RuleForEach(x => x.NotificationSettings)
                .Must(notification =>
                {
                    // A null IsNotApplicable counts as false.
                    var isNotApplicable = notification.IsNotApplicable ?? false;
                    // An entry passes only with a deadline and the flag not set, or with no
                    // deadline, the flag set and a non-blank note; a deadline with the flag set,
                    // or the flag with a whitespace-only note, fails.
                    return (notification.InternalDeadline.HasValue && !isNotApplicable)
                        || (!notification.InternalDeadline.HasValue && isNotApplicable
                            && !string.IsNullOrWhiteSpace(notification.NotApplicableNote));
                })
                .WithMessage("Each notification must have either an Internal Deadline or be marked as Not Applicable with a note.")
                .WithName("Notification Settings");
        }
    }
}
