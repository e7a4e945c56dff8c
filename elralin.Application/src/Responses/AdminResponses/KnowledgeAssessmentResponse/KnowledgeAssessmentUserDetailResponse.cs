/*
 * Per-user summary for a knowledge assessment with overall totals and a row per attempt. Time
 * taken is a preformatted string at both levels.
 */
namespace elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;

public class KnowledgeAssessmentUserDetailResponse
{
    public string Name { get; set; }
    public int TotalScore { get; set; }
    public int TotalAttempts { get; set; }
    public string TotalTimeTaken { get; set; }
    public string Status { get; set; }
    /// <summary>
    /// Initialized empty, so a user without attempts serializes an empty list rather than null.
    /// </summary>
    public List<KnowledgeAssessmentUserAttemptResponse> Attempts { get; set; } = new List<KnowledgeAssessmentUserAttemptResponse>();
}

public class KnowledgeAssessmentUserAttemptResponse
{
    public Guid Id { get; set; }
    public int Score { get; set; }
    public int Attempt { get; set; }
    public string TimeTaken { get; set; }
    public string Status { get; set; }
}
