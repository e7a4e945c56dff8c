/*
 * Reports the result of an assessment attempt: status, score against total, attempts used and
 * left, and retake wait, with times as text.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.UserResponses;
public class PostAssessmentResponse
{
    public AssessmentStatusEnum Status { get; set; }
    public int Score { get; set; }
    public int TotalScore { get; set; }
    public string? TimeTaken { get; set; }
    public int TotalAttempts { get; set; }
    public int RemainingAttempts { get; set; }
    public string? RetakeDelay { get; set; }
    public string? LastAttemptedAt { get; set; }
    public Guid? AttemptId { get; set; }
}
