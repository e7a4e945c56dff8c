/*
 * Lists requests from trainees to retake a training or assessment. Each row has the request and
 * review reasons, score, status, and the requested, last-attempt and reviewed timestamps, each
 * split into string parts.
 */
namespace elralin.Application.Responses.AdminResponses.RetakeResponses;

public class RetakeRequestDetailResponse
{
}

public class RetakeRequestsResponse
{
    public Guid Id { get; set; }

    public string TraineeName { get; set; }

    public string RequestReason { get; set; }

    /// <summary>
    /// Score is an optional string, not a number.
    /// </summary>
    public string? Score { get; set; }

    public string Type { get; set; }

    public string? LastAttemptAt { get; set; }

    public string? LastAttemptAtDate { get; set; }
    public string? LastAttemptAtTime { get; set; }

    /// <summary>
    /// The review fields are nullable and can stay unset, while the requested-at parts are
    /// required.
    /// </summary>
    public string? ResponseReason { get; set; }

    public string? ReviewedAt { get; set; }

    public string? ReviewedAtDate { get; set; }
    public string? ReviewedAtTime { get; set; }

    public string? ReviewedByName { get; set; }

    public string TrainingAssessmentTitle { get; set; }

    public string RequestedAt { get; set; }

    public string RequestedAtDate { get; set; } = null!;
    public string RequestedAtTime { get; set; } = null!;

    public string TrainingName { get; set; }

    public string Status { get; set; }

    public string Category { get; set; }
}
