/*
 * Retake request states with no Display attributes; Approved is 0, the default.
 */
namespace elralin.Shared.Enums.Training
{
    public enum RetakeStatus
    {
        Approved = 0,
        Pending = 1,
        Denied = 2,
    }
}
