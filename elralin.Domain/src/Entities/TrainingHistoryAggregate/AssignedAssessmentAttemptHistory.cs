/*
 * One numbered attempt at an assigned assessment, keeping its score, time taken, status, an
 * optional answers snapshot and the per-question results.
 */
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System.Text.Json.Serialization;


namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssignedAssessmentAttemptHistory : BaseEntity, IAuditableEntity
{
    public Guid SourceAttemptId { get; set; }
    public Guid AssignedAssessmentHistoryId { get; set; }
    public int Score { get; set; }
    public int Attempt { get; set; }
    public string? TimeTaken { get; set; }
    public AssessmentStatusEnum Status { get; set; }
    /// <summary>
    /// Answers kept as a JSON string, or null when no snapshot was stored, alongside the
    /// AssessmentResults rows.
    /// </summary>
    public string? AnswersSnapshotJson { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public AssignedAssessmentHistory AssignedAssessment { get; set; } = null!;
    public ICollection<AssessmentResultHistory> AssessmentResults { get; set; }
}
