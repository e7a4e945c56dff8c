/*
 * One assessment row in a user's list, with scores, attempt limit and count, status text, timing
 * and assignment times, its categories and an optional related item given by kind, name and id.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.UserResponses;
public class UserKnowledgeAssessmentListResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public int TotalScore { get; set; }
    public int ObtainedScore { get; set; }
    /// <summary>
    /// Both counts are given as they are, and the class derives nothing from them, such as attempts
    /// left.
    /// </summary>
    public int MaxAttemptCount { get; set; }
    public int CurrentAttemptCount { get; set; }
    public string Status { get; set; } = null!;
    public string? TotalTimeTaken { get; set; }
    public string? RetakeDelay { get; set; }
    public string? LastAttemptedAt { get; set; }
    public string? LastAttemptedAtDate { get; set; }
    public string? LastAttemptedAtTime { get; set; }
    public string? AssignedAt { get; set; }
    public string? AssignedAtDate { get; set; }
    public string? AssignedAtTime { get; set; }
    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;
    public string? RelatedItem { get; set; }
    public string? RelatedItemName { get; set; }
    public Guid? RelatedItemId { get; set; }
}
