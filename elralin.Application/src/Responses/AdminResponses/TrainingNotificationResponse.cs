/*
 * Carries the reminder set up for one training: recurrence, method, description and a list of
 * settings that each hold an Index.
 */
namespace elralin.Application.Responses.AdminResponses;

public class ViewTrainingReminderResponse
{
    /// <summary>
    /// TrainingId is a required string here, unlike the optional one in ViewReminderResponse.
    /// </summary>
    public string TrainingId { get; set; } = null!;

    public string ReminderRecurring { get; set; } = null!;

    public string Method { get; set; } = null!;

    public string Description { get; set; } = null!;

    public ICollection<ViewTrainingReminderSettingResponse> ReminderSettings { get; set; } = null!;
}

public class ViewTrainingReminderSettingResponse
{
    public int Index { get; set; }

    public string ReminderType { get; set; }
}
