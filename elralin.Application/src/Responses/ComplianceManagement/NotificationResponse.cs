namespace elralin.Application.Responses.ComplianceManagement;

/// <summary>
/// Types of notifications in the compliance system
/// </summary>
public enum NotificationTypeEnum
{
    /// <summary>
    /// Members carry no explicit values, so reordering changes their numeric values wherever those
    /// are stored.
    /// </summary>
    NewIncident,
    IncidentAwaiting, // "NOTIFICATION AWAITING AN ASSESSMENT OUTCOME"
    ApproachingDeadline, // "NOTIFICATION FOR WHICH A DEADLINE IS APPROACHING"
    OverdueDeadline // "NOTIFICATION FOR WITHIN WHICH A DEADLINE HAS BEEN MISSED"
}

/// <summary>
/// Priority levels for notifications
/// </summary>
public enum NotificationPriorityEnum
{
    /// <summary>
    /// Declared from lowest to highest, so numeric comparison follows priority order.
    /// </summary>
    Low,
    Medium,
    High,
    Critical
}

/// <summary>
/// Breach assessment results
/// </summary>
public enum BreachAssessmentResultEnum
{
    Breach,
    NotABreach,
    Pending
}
