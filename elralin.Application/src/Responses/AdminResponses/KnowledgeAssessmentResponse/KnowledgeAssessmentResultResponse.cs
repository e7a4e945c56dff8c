/*
 * Result of one assessment attempt: score, status and attempt number, with per-question detail
 * rows.
 */
namespace elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;

public class KnowledgeAssessmentResultResponse
{
    public int Score { get; set; }
    public string Status { get; set; }
    public int Attempt { get; set; }
    /// <summary>
    /// Starts as an empty list so items can be added without a null check.
    /// </summary>
    public ICollection<AssessmentResultDetailResponse> AssessmentResults = new List<AssessmentResultDetailResponse>();
}

public class AssessmentResultDetailResponse
{
    public string QuestionTitle { get; set; }
    public string Answer { get; set; }
    public bool IsCorrect { get; set; }
    public int Score { get; set; }
}
