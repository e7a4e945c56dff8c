/*
 * Holds the settings for updating a reminder tied to a training, a knowledge assessment or a
 * learning path, and validates them through LazyValidator into ValidationResult. The validator
 * checks that both enums hold defined values, that a notification method and a settings collection
 * are present, and that the three optional ids agree with ReminderType. ReminderNotificationMethod
 * defaults to "email" and ReminderSettings to an empty list, so leaving them unset passes their
 * rules.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.ReminderRequests;

public class UpdateReminderRequest : BaseRequestWithValidation
{
    public ReminderTypeEnum ReminderType { get; set; }
    public Guid? TrainingId { get; set; }
    public Guid? AssessmentId { get; set; }
    public Guid? LearningPathId { get; set; }
    public ReminderRecurrenceTypeEnum ReminderRecurring { get; set; }
    public string Description { get; set; }
    public string ReminderNotificationMethod { get; set; } = "email";
    public ICollection<ReminderSettingRequest> ReminderSettings { get; set; } = new List<ReminderSettingRequest>();

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateReminderRequestValidator>(this);
    }
}

public class ReminderSettingRequest
{
    public int Index { get; set; }
    public ReminderTimeEnum ReminderType { get; set; }
}

public class UpdateReminderRequestValidator : AbstractValidator<UpdateReminderRequest>
{
    public UpdateReminderRequestValidator()
    {
        RuleFor(x => x.ReminderType)
            .IsInEnum()
            .WithMessage("Invalid reminder type.");

        // The rule targets the whole request because the check spans four properties; any mismatch
        // yields this single message.
        RuleFor(x => x)
            .Must(ValidateEntityId)
            .WithMessage("Exactly one entity ID (TrainingId, AssessmentId, or LearningPathId) must be provided based on ReminderType.");

        RuleFor(x => x.ReminderRecurring)
            .IsInEnum()
            .WithMessage("Invalid reminder recurrence type.");

        RuleFor(x => x.ReminderNotificationMethod)
            .NotEmpty()
            .WithMessage("Reminder notification method is required.");

        RuleFor(x => x.ReminderSettings)
            .NotNull()
            .WithMessage("Reminder settings are required.");
    }

    /// <summary>
    /// Example: ReminderType Training with only TrainingId set passes; also setting LearningPathId
    /// fails, as does KnowledgeAssessment with only TrainingId. Undefined enum values reach the
    /// default arm and fail here as well as in IsInEnum.
    /// </summary>
    private static bool ValidateEntityId(UpdateReminderRequest request)
    {
        // Ensure one of TrainingId, AssessmentId, LearningPathId matches ReminderType
        return request.ReminderType switch
        {
            ReminderTypeEnum.Training => request.TrainingId.HasValue && !request.AssessmentId.HasValue && !request.LearningPathId.HasValue,
            ReminderTypeEnum.KnowledgeAssessment => request.AssessmentId.HasValue && !request.TrainingId.HasValue && !request.LearningPathId.HasValue,
            ReminderTypeEnum.LearningPath => request.LearningPathId.HasValue && !request.TrainingId.HasValue && !request.AssessmentId.HasValue,
            _ => false // For invalid ReminderTypeEnum values
        };
    }
}
