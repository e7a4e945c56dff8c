/*
 * Carries reminder settings for one learning path: recurrence, description, notification method
 * and a list of reminder entries. ValidateAsync runs UpdateLearningPathReminderRequestValidator
 * through LazyValidator into ValidationResult; that validator registers no rules.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.LearningPathRequests;

public class UpdateLearningPathReminderRequest : BaseRequestWithValidation
{
    public Guid LearningPathId { get; set; }
    
    public ReminderRecurrenceTypeEnum ReminderRecurring { get; set; }
    public string? Description { get; set; }
    
    /// <summary>
    /// Is "email" when the caller leaves it unset; any other string also passes, since no rule
    /// checks it.
    /// </summary>
    public string ReminderNotificationMethod { get; set; } = "email";
    
    public ICollection<LearningPathReminderSettingRequest> ReminderSettings { get; set; } = null!;
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateLearningPathReminderRequestValidator>(this);
    }
}

public class UpdateLearningPathReminderRequestValidator : AbstractValidator<UpdateLearningPathReminderRequest>
{
    public UpdateLearningPathReminderRequestValidator()
    {
    }
}

/// <summary>
/// One reminder entry, pairing an int Index with a ReminderTimeEnum value.
/// </summary>
public class LearningPathReminderSettingRequest
{
    public int Index { get; set; }
    public ReminderTimeEnum ReminderType { get; set; }
}
