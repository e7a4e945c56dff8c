/*
 * Carries one reminder for admin views: its type, target ids, recurrence, method and description,
 * with a list of settings that each hold an Index.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses;

public class ViewReminderResponse
{
    public ReminderTypeEnum ReminderType { get; set; }

    /// <summary>
    /// The three target ids are optional strings, and the type does not require exactly one of them
    /// to be set.
    /// </summary>
    public string? TrainingId { get; set; }

    public string? AssessmentId { get; set; }
    public string? LearningPathId { get; set; }

    public string ReminderRecurring { get; set; } = null!;

    public string Method { get; set; } = null!;

    public string Description { get; set; } = null!;

    public ICollection<ViewReminderSettingResponse> ReminderSettings { get; set; } = new List<ViewReminderSettingResponse>();
}
public class ViewReminderSettingResponse
{
    public int Index { get; set; }

    public string ReminderType { get; set; }
}
