/*
 * Carries the reminder set up for one learning path: recurrence, method, description and a list of
 * settings that each hold an Index.
 */
namespace elralin.Application.Responses.AdminResponses;

public class ViewLearningPathReminderResponse
{
    public string LearningPathId{ get; set; } = null!;

    public string ReminderRecurring { get; set; } = null!;

    public string Method { get; set; } = null!;

    public string Description { get; set; } = null!;

    /// <summary>
    /// Starts as null, unlike the list in ViewReminderResponse, so it must be assigned.
    /// </summary>
    public ICollection<ViewLearningPathReminderSettingResponse> ReminderSettings { get; set; } = null!;
}

public class ViewLearningPathReminderSettingResponse
{
    public int Index { get; set; }

    public string ReminderType { get; set; }
}
