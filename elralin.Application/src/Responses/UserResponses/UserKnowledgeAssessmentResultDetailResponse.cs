/*
 * Reports one assessment attempt's result, with a row per question giving its score, status, title
 * and the user's answer.
 */
namespace elralin.Application.Responses.UserResponses;
public class UserKnowledgeAssessmentResultDetailResponse
{
    public int Attempt { get; set; }
    public string Status { get; set; } = string.Empty;
    public int TotalScore { get; set; }
    /// <summary>
    /// Defaults to an empty list, and the text fields default to empty strings, so none of them
    /// starts as null.
    /// </summary>
    public ICollection<UserKnowledgeAssessmentQuestionResultResponse> AssessmentResults { get; set; } = new List<UserKnowledgeAssessmentQuestionResultResponse>();
}
public class UserKnowledgeAssessmentQuestionResultResponse
{
    public int Score { get; set; }
    public string QuestionStatus { get; set; } = string.Empty;
    public string QuestionTitle { get; set; } = string.Empty;
    public string Answer { get; set; } = string.Empty;
}
