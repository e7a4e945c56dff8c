/*
 * Submits an assessment's answers as a list that starts empty rather than null, and each entry
 * names a question with an optional answer id and text.
 */
namespace elralin.Application.Requests.UserRequests.UserKnowldege;

public class SubmitAssessmentRequest
{
    public Guid AssessmentId { get; set; }
    public ICollection<SubmitQuestionAnswerRequest> AssessmentQuestions { get; set; } = new List<SubmitQuestionAnswerRequest>();
}

public class SubmitQuestionAnswerRequest
{
    public Guid QuestionId { get; set; }
    public string? AnswerId { get; set; }
    public string? AnswerText { get; set; }
}
