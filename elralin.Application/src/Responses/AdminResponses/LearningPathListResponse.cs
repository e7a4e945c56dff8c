/*
 * Lists learning paths for admins. Each row carries status, split created and updated timestamps,
 * assignee data, the linked assessment, categories and its sequence of trainings.
 * LearningPathSequenceResponse is one step in that sequence and carries an Index.
 */
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses;

public class LearningPathListResponse
{
    public Guid Id { get; set; }

    public string? Title { get; set; }

    public string? Description { get; set; }
    public string CompletionType { get; set; }

    public LearningPathVisibilityStatusEnum VisibilityStatus { get; set; }

    public string? CreatedAt { get; set; }

    public string? CreatedAtDate { get; set; }
    public string? CreatedAtTime { get; set; }

    public string? UpdatedAt { get; set; }

    public string? UpdatedAtDate { get; set; }
    public string? UpdatedAtTime { get; set; }

    public bool IsDeleted { get; set; }

    public TrainingAssigneeTypeEnum AssigneeType { get; set; }

    public string CreatedByName { get; set; } = null!;




    public Guid? AssessmentId { get; set; }

    public string? AssessmentName { get; set; }

    //navigationProperty
    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;
    /// <summary>
    /// The four assignee id lists are nullable and have no initializer, so any of them may be null
    /// rather than empty.
    /// </summary>
    public ICollection<Guid>? UserIds { get; set; } 
    public ICollection<Guid>? TeamIds { get; set; }
    public ICollection<Guid>? DepartmentIds { get; set; }
    public ICollection<Guid>? LocationIds { get; set; }
    public ICollection<LearningPathSequenceResponse> Sequences { get; set; } = null!;
}

public class LearningPathSequenceResponse
{
    public Guid Id { get; set; }

    public TrainingCategoryEnum Category { get; set; }

    public bool CanSkip { get; set; }

    public int Index { get; set; }


    /// <summary>
    /// TrainingId is a Guid here, while LearningPathSequenceEditResponse carries it as a string.
    /// </summary>
    public Guid TrainingId { get; set; }
}
