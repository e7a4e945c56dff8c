/*
 * Describes a new knowledge assessment as a tree. The request holds retake, attempt, shuffle and
 * scoring settings plus a collection of questions, and each question holds its own collection of
 * answers. ValidateAsync runs CreateKnowledgeAssessmentRequestValidator through LazyValidator and
 * stores the outcome in ValidationResult; that validator's constructor registers no rules.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;

public class CreateKnowledgeAssessmentRequest : BaseRequestWithValidation
{
    public string Title { get; set; } = null!;
    public string? Description { get; set; }
    public AssessmentVisibilityStatusEnum VisibilityStatus { get; set; }
    public AssessmentCreationTypeEnum AssessmentCreationType { get; set; }
    public string? Version { get; set; }
    public bool IsRetakeEnabled { get; set; }
    public int MaxAttemptCount { get; set; }
    
    public string RetakeDelay { get; set; }
    public bool ShuffleQuestionsAns { get; set; }
    public int TotalScore { get; set; }
    public double PassingPercentage { get; set; }
    /// <summary>
    /// Marked nullable, so callers may leave categories out.
    /// </summary>
    public ICollection<Guid>? CategoryIds { get; set; }
    public ICollection<CreateKnowledgeAssessmentQuestionList> Questions { get; set; }
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<CreateKnowledgeAssessmentRequestValidator>(this);
    }
}

/// <summary>
/// Question entry; unlike the answer entries, it carries a score, an Index and a QuestionType.
/// </summary>
public class CreateKnowledgeAssessmentQuestionList
{
    public string Title { get; set; } = null!;
    public string AcceptedAnswerLabel { get; set; } = null!;
    public int Score { get; set; }
    public int Index { get; set; } 
    
    public QuestionTypeEnum QuestionType { get; set; }
    public ICollection<CreateKnowledgeQuestionAnswersList> Answers { get; set; }
}

/// <summary>
/// Answer option of a question, with no Id or Index of its own, unlike
/// UpdateKnowledgeQuestionAnswersList.
/// </summary>
public class CreateKnowledgeQuestionAnswersList
{
    public string Title { get; set; } = null!;
    public string Label { get; set; } = null!;
}

public class CreateKnowledgeAssessmentRequestValidator : AbstractValidator<CreateKnowledgeAssessmentRequest>
{
    public CreateKnowledgeAssessmentRequestValidator()
    {
    }
}
