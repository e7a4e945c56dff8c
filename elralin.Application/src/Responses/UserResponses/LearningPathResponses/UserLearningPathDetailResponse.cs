/*
 * Describes one learning path as a user sees it. It holds header fields, an overall status string
 * and a paged list of the path's trainings. Each training carries its sequence, category data,
 * progress text and assessment links.
 */
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.UserResponses.LearningPathResponses;
public class UserLearningPathDetailResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string CreatedAt { get; set; }
    public string CreatedAtDate { get; set; }
    public string CreatedAtTime { get; set; }
    public bool FinalAssessmentIncluded { get; set; }
    public string OverallStatus { get; set; }
    /// <summary>
    /// Stored apart from the paged Trainings list, whose current page may hold fewer items than
    /// this total.
    /// </summary>
    public int TotalTrainingsCount { get; set; }
    public PagedResult<UserLearningPathTrainingDetailResponse> Trainings { get; set; }
}

public class UserLearningPathTrainingDetailResponse
{
    public int Sequence { get; set; }
    public Guid TrainingId { get; set; }
    /// <summary>
    /// AssessmentId and AssignedAssessmentId are both nullable. HasAssessment and IsFinalAssessment
    /// are separate flags, and nothing here ties them to those ids.
    /// </summary>
    public Guid? AssessmentId { get; set; }
    public Guid? AssignedAssessmentId { get; set; }
    public string Title { get; set; }

    /// <summary>
    /// Category appears three ways: a display string, a collection of category entries and a
    /// TrainingCategoryEnum value. Each is set independently.
    /// </summary>
    public string Category { get; set; }
    public ICollection<GetCategoryResponse> Categories { get; set; }
    public TrainingCategoryEnum TrainingCategory { get; set; }
    public string Status { get; set; }
    public string Action { get; set; }
    public bool HasAssessment { get; set; }
    public bool IsFinalAssessment { get; set; }
}
