/*
 * Reports trainee progress on a learning path, with one row per user that holds an overall status
 * and one record per sequence step.
 */
using elralin.Domain.Entities.LearningPathAggregate;

namespace elralin.Application.Responses.AdminResponses;

public class LearningPathRecordsResponse
{
    public Guid UserId { get; set; }

    public string TraineeName { get; set; }

    public string? Status { get; set; }

    //navigationProperty
    public ICollection<LearningPathSequenceRecordResponse> SequenceRecords { get; set; } = null!;
}

public class LearningPathSequenceRecordResponse
{
    /// <summary>
    /// Sequence is the step's position as an int, and Category is free text in this type.
    /// </summary>
    public int Sequence { get; set; }

    public string Category { get; set; }

    public string? TrainingName { get; set; }

    public string? FinalAssessment { get; set; }

    public string? Status { get; set; }
}
