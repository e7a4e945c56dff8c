/*
 * Supplies a learning path in the form an edit view reads: title, description, visibility, linked
 * assessment, categories and the training sequence.
 */
using elralin.Domain.Entities.LearningPathAggregate;

namespace elralin.Application.Responses.AdminResponses;

public class LearningPathEditDetailResponse
{
    public Guid Id { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public LearningPathVisibilityStatusEnum VisibilityStatus { get; set; }
    public Guid? AssessmentId { get; set; }
    public string? AssessmentName { get; set; }
    /// <summary>
    /// Categories appear both as bare ids and as GetCategoryResponse objects, and nothing here
    /// keeps the two lists in step.
    /// </summary>
    public ICollection<Guid> CategoryIds { get; set; }
    public ICollection<GetCategoryResponse> Categories { get; set; }
    public ICollection<LearningPathSequenceEditResponse> Sequences { get; set; }
}

public class LearningPathSequenceEditResponse
{
    public Guid Id { get; set; }
    public string TrainingId { get; set; }
    public string TrainingTitle { get; set; }
    public string Category { get; set; }
    public int Index { get; set; }
}
