/*
 * Describes an edit of an existing knowledge assessment as a tree: settings, an assignee type,
 * category ids, questions that each hold answers, and assignees. Question and answer entries carry
 * a Guid Id, and answers also carry an Index, which the create request's entries lack.
 * ValidateAsync runs UpdateKnowledgeAssessmentRequestValidator through LazyValidator and stores
 * the outcome in ValidationResult; that validator registers no rules.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;

public class UpdateKnowledgeAssessmentRequest : BaseRequestWithValidation
{
    public string Title { get; set; } = null!;
    public string? Description { get; set; }
    public AssessmentVisibilityStatusEnum VisibilityStatus { get; set; }
    public string? Version { get; set; }
    public bool IsRetakeEnabled { get; set; }
    public int MaxAttemptCount { get; set; }
    
    public string RetakeDelay { get; set; }
    public bool ShuffleQuestionsAns { get; set; }
    public int TotalScore { get; set; }
    public double PassingPercentage { get; set; }
    public TrainingAssigneeTypeEnum AssigneeType { get; set; }
    public ICollection<Guid>? CategoryIds { get; set; }
    public ICollection<UpdateKnowledgeAssessmentQuestionList> Questions { get; set; }
    public ICollection<UpdateKnowledgeAssessmentAssigneeList> Assignees { get; set; }
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateKnowledgeAssessmentRequestValidator>(this);
    }
}

/// <summary>
/// Question entry with the same shape as the create version, plus a Guid Id.
/// </summary>
public class UpdateKnowledgeAssessmentQuestionList
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string AcceptedAnswerLabel { get; set; } = null!;
    public int Score { get; set; }
    public int Index { get; set; } 
    
    public QuestionTypeEnum QuestionType { get; set; }
    public ICollection<UpdateKnowledgeQuestionAnswersList> Answers { get; set; }
}

/// <summary>
/// Answer entry that carries both its own Id and an Index.
/// </summary>
public class UpdateKnowledgeQuestionAnswersList
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string Label { get; set; } = null!;
    public int Index { get; set; }
}

/// <summary>
/// Wraps a single Guid Id per assignee rather than using a bare Guid, unlike CategoryIds.
/// </summary>
public class UpdateKnowledgeAssessmentAssigneeList
{
    public Guid Id { get; set; }
}

public class UpdateKnowledgeAssessmentRequestValidator : AbstractValidator<UpdateKnowledgeAssessmentRequest>
{
    public UpdateKnowledgeAssessmentRequestValidator()
    {
    }
}
