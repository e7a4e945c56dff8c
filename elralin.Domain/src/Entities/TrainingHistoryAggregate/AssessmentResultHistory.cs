/*
 * Scored answer to one question: the text given, whether it was correct and the points earned.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Shared.Abstractions;
using System.Text.Json.Serialization;


namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssessmentResultHistory : BaseEntity, IAuditableEntity
{
    public Guid AssessmentQuestionId { get; set; }
    public string? Answer { get; set; }
    public bool IsCorrect { get; set; }
    public int Score { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Points at the AssessmentQuestion type rather than the question history record, and null!
    /// marks it as required.
    /// </summary>
    public AssessmentQuestion AssessmentQuestion { get; set; } = null!;
}
