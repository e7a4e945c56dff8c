/*
 * Holds the retake, shuffle, passing and scoring options of one assessment, linked by
 * AssessmentId; Assessment exposes it as an optional single setting.
 */
namespace elralin.Domain.Entities.AssessmentAggregate;

using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

public class AssessmentSetting : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid AssessmentId { get; set; }

    public bool IsRetakeEnabled { get; set; }
    public int MaxAttemptCount { get; set; }
    /// <summary>
    /// Held as a string, so this type does not fix its format.
    /// </summary>
    public string RetakeDelay { get; set; }
    public bool ShuffleQuestionsAns { get; set; }
    public double PassingPercentage { get; set; }
    public int TotalScore { get; set; }
    public bool IsShuffle { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public Assessment Assessment { get; set; }
}
