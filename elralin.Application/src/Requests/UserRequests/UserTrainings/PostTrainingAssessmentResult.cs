/*
 * Carries a training assessment result, where each question has a nullable list of answer ids and
 * nullable free text. AssessmentType defaults to "module" when it is not set.
 */
namespace elralin.Application.Requests.UserRequests.UserTrainings;

public class PostTrainingAssessmentResult
{
    public Guid TrainingId { get; set; }
    public Guid AssessmentId { get; set; }
    public string TimeTaken { get; set; }
    public string AssessmentType { get; set; } = "module";
    public ICollection<PostTrainingQuestion>? Questions { get; set; }
}

public class PostTrainingQuestion
{
    public Guid Id { get; set; }
    public ICollection<string>? AnswerIds { get; set; }
    public string? Answer { get; set; }
}
