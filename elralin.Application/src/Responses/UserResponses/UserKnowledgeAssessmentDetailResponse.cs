/*
 * Describes an assessment for a user as nested questions, each with its answer choices, plus the
 * total and obtained score.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.UserResponses;
public class UserKnowledgeAssessmentDetailResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    /// <summary>
    /// Starts null despite its non-nullable type, so the collection must be assigned before it is
    /// read.
    /// </summary>
    public ICollection<AssessmentQuestionDetailResponse> AssessmentQuestions { get; set; } = null!;
    public int TotalScore { get; set; }
    public int ObtainedScore { get; set; }
}

public class AssessmentQuestionDetailResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public QuestionTypeEnum QuestionType { get; set; }
    public ICollection<QuestionAnswerResponse> QuestionAnswers { get; set; } = null!;
}
public class QuestionAnswerResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string? Label { get; set; }
}
