/*
 * Pairs a training id with an assessment id, both plain Guids.
 */
namespace elralin.Application.Requests.UserRequests.UserTrainings;

public class PostTrainingAssessmentStartedRequest
{
    public Guid TrainingId { get; set; }
    public Guid AssessmentId { get; set; }
}
