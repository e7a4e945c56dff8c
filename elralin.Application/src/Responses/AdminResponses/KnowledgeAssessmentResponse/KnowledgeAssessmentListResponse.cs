/*
 * Flat list row for a knowledge assessment plus two small title types for linked items. Timestamps
 * are preformatted strings, given both whole and split into date and time. Assignees are exposed
 * as separate id lists per kind alongside a type string.
 */
namespace elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;

public class KnowledgeAssessmentListResponse
{
    public System.Guid Id { get; set; }
    public string? Title { get; set; }
    public string? Type { get; set; }
    public string? Version { get; set; }
    public string? LinkedCategory { get; set; }
    public string? VisibilityStatus { get; set; }

    public string? CreatedByName { get; set; }
    /// <summary>
    /// Strings rather than DateTime, so any formatting and time zone choice is made before this
    /// object is filled.
    /// </summary>
    public string? CreatedAt { get; set; }
    public string? CreatedAtDate { get; set; }
    public string? CreatedAtTime { get; set; }

    public string? UpdatedAt { get; set; }
    public string? UpdatedAtDate { get; set; }
    public string? UpdatedAtTime { get; set; }
    public bool IsDeleted { get; set; }

    public string? AssigneeType { get; set; }
    /// <summary>
    /// Each id list is nullable and typically only the one matching AssigneeType is relevant.
    /// </summary>
    public ICollection<Guid>? UserIds { get; set; }
    public ICollection<Guid>? TeamIds { get; set; }
    public ICollection<Guid>? DepartmentIds { get; set; }
    public ICollection<Guid>? LocationIds { get; set; }

    /// <summary>
    /// These two collections have no initializer, so they stay null unless the mapping sets them.
    /// </summary>
    public ICollection<LinkedLearningPathsList> LearningPaths { get; set; }
    public ICollection<LinkedTrainingsList> Trainings { get; set; }
    /// <summary>
    /// Nullable, which fits the category resolvers that return null when no live categories exist.
    /// </summary>
    public ICollection<GetCategoryResponse>? Categories { get; set; }

}

public class LinkedLearningPathsList
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}

public class LinkedTrainingsList
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}
