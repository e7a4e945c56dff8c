/*
 * Reports the outcome of a submitted training assessment: result type, scores, percentage as text,
 * allowed and remaining retakes, and retake delay.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.UserResponses.UserTrainings;
public class PostTrainingResponse
{
    public PostAssessmentResultTypeEnum AssessmentStatus { get; set; }
    public int RemainingRetake { get; set; }
    public string ObtainedPercentage { get; set; } = null!;
    public int ObtainedScore { get; set; }
    public int TotalScore { get; set; }

    public int MaxAttemptCount { get; set; }

    public string? RetakeDelay { get; set; }
}
