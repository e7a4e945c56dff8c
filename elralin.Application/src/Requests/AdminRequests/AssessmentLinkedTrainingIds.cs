/*
 * Holds one training id, used as an element of LinkWithTrainingRequest.Trainings.
 */
namespace elralin.Application.Requests.AdminRequests
{
    public class AssessmentLinkedTrainingIds
    {
        public Guid TrainingId { get; set; }
    }
}
