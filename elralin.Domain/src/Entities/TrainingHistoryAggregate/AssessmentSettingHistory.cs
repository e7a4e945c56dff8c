/*
 * Retake, attempt-limit, passing-percentage and total-score settings for one assessment record,
 * linked by required assessment and training ids and an optional module id.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System.Text.Json.Serialization;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssessmentSettingHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid SourceAssessmentSettingId { get; set; }
    public Guid AssessmentHistoryId { get; set; }
    public Guid TrainingHistoryId { get; set; }
    public Guid? TrainingModuleHistoryId { get; set; }
    public bool IsRetakeEnabled { get; set; }
    public int MaxAttemptCount { get; set; }
    /// <summary>
    /// Held as a double, so a fractional threshold such as 72.5 can be stored, while TotalScore
    /// beside it is a whole number.
    /// </summary>
    public double PassingPercentage { get; set; }
    public int TotalScore { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public AssessmentHistory AssessmentHistory { get; set; }
    public TrainingHistory TrainingHistory { get; set; }
    public TrainingModuleHistory TrainingModuleHistory { get; set; }
}
