/*
 * Reports a training completion result with scores and retakes, and whether certificate and
 * attestation download is enabled, which defaults to false.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.UserResponses.UserTrainings;
public class UserMarkTrainingAsCompleteResponse
{
    public PostAssessmentResultTypeEnum Status { get; set; }
    public int RemainingRetake { get; set; }
    public string ObtainedPercentage { get; set; } = null!;
    public int ObtainedScore { get; set; }
    public int TotalScore { get; set; }
    public bool IsCertAttestationDownloadEnabled { get; set; } = false;
}
