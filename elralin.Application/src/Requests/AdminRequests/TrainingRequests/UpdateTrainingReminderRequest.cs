/*
 * Carries a training id, a recurrence pattern, a notification method string, a description and an
 * ordered list of reminder times. ValidateAsync runs UpdateTrainingReminderRequestValidator
 * through LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;
using elralin.Shared;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class UpdateTrainingReminderRequest : BaseRequestWithValidation
{
    public Guid TrainingId { get; set; }
    public ReminderRecurrenceTypeEnum ReminderRecurring { get; set; }
    /// <summary>
    /// Defaults to "email" when omitted. Unlike the enum in
    /// CreateUpdateTrainingReminderSettingRequest, this value is free text.
    /// </summary>
    public string? ReminderNotificationMethod { get; set; } = "email";
    public string? Description { get; set; }
    public ICollection<TrainingReminderSettingRequest> ReminderSettings { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateTrainingReminderRequestValidator>(this);
    }
}

public class UpdateTrainingReminderRequestValidator : AbstractValidator<UpdateTrainingReminderRequest>
{
    public UpdateTrainingReminderRequestValidator()
    {

    }
}

public class TrainingReminderSettingRequest
{

    public int Index { get; set; }
    public ReminderTimeEnum ReminderType { get; set; }
}
