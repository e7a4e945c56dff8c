/*
 * Represents one row of the admin training list, with version, linked assessment, timestamps,
 * assignees, module count, creator and categories.
 */
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses.TrainingResponses;

public class TrainingListResponse
{
    public Guid Id { get; set; }
    public string? Version { get; set; }

    public string Title { get; set; } = null!;

    /// <summary>
    /// InitiatedType, Status and AssigneeType are strings here, while the detail responses use
    /// enums for them.
    /// </summary>
    public string? InitiatedType { get; set; } = null!;

    public string? LinkedAssessment { get; set; } = null!;
    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }
    public string? LinkedAssessmentId { get; set; } = null!;

    public string? CreatedAt { get; set; } = null!;
    public string? CreatedAtDate { get; set; } = null!;
    public string? CreatedAtTime { get; set; } = null!;

    public string? Status { get; set; } = null!;

    public bool IsDeleted { get; set; } = false;

    public string? AssigneeType { get; set; } = null!;


    public string? AssignToDisplay { get; set; } = null!;

    /// <summary>
    /// The assignee id lists are nullable and uninitialised, so each can be null rather than empty.
    /// </summary>
    public ICollection<Guid>? UserIds { get; set; }
    public ICollection<Guid>? TeamIds { get; set; }

    public ICollection<Guid>? DepartmentIds { get; set; }

    public ICollection<Guid>? LocationIds { get; set; }

    /// <summary>
    /// TotalModulesCount is set explicitly to 0, the int default, just as IsDeleted is set to
    /// false.
    /// </summary>
    public int TotalModulesCount { get; set; } = 0;

    public string CreatedByName { get; set; } = null!;
    //navigationProperties
    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;
}
