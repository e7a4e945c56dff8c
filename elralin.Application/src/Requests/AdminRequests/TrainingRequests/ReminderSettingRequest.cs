/*
 * Holds one reminder setting in an admin training request: an index plus its reminder type.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class ReminderSettingRequest
{
    public int Index { get; set; }
    public ReminderTypeEnum ReminderType { get; set; }
}
