using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.TrainingAggregate;

/// <summary>
/// One module of a training; TrainingModuleHistory copies it.
/// </summary>
public class TrainingModule : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string? Title { get; set; }

    /// <summary>
    /// Order of the module within its training.
    /// </summary>
    public int Index { get; set; }
    public string? MainContent { get; set; }

    public bool CanCopy { get; set; }
    public bool CanReadAloud { get; set; }
    public bool HasWatermark { get; set; }

    public Guid TrainingId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public Training Training { get; set; } = null!;
    /// <summary>
    /// Inverse of Assessment.TrainingModule; null when the module has no assessment.
    /// </summary>
    public Assessment? ModuleAssessment { get; set; }
    public ICollection<ContentAttachment> ContentAttachments { get; set; } = new List<ContentAttachment>();
    public ICollection<EmbedLink> EmbedLinks { get; set; } = new List<EmbedLink>();
}
