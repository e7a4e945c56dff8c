/*
 * Describes a learning path in a user's list view: title, visibility, progress status, assignment
 * time as preformatted strings, categories, and a sequence of trainings with each one's category
 * and progress.
 */
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared.Enums.Training;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.UserResponses.LearningPathResponses;
public class UserLearningPathListResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public LearningPathVisibilityStatusEnum VisibilityStatus { get; set; }
    /// <summary>
    /// An enum here, while the detail view reports OverallStatus as a string.
    /// </summary>
    public TrainingProgressStatus Status { get; set; }

    public string AssignedAt { get; set; }
    public string AssignedAtDate { get; set; }
    public string AssignedAtTime { get; set; }

    /// <summary>
    /// Not initialized, so it stays null unless the builder assigns a collection.
    /// </summary>
    public ICollection<UserLearningSequenceResponse> Sequences { get; set; }
    public ICollection<GetCategoryResponse> Categories { get; set; }
    public Guid? AssessmentId { get; set; }
}

public class UserLearningSequenceResponse
{
    public Guid TrainingId { get; set; }
    public string Title { get; set; }
    public TrainingCategoryEnum Category { get; set; }
    public TrainingProgressStatus ProgressStatus { get; set; }
}
