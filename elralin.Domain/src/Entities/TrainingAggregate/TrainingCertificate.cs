using elralin.Domain.Entities.CertificateAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.TrainingAggregate;

/// <summary>
/// Certificate template for a training; AssignedTrainingCertificate copies its values when issued.
/// </summary>
public class TrainingCertificate : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string? Title { get; set; }
    public string? SubTitle { get; set; }
    public string? Description { get; set; }
    public int ExpirationInDays { get; set; }
    public bool IsCertExpirationEnabled { get; set; } = true;

    // Certificate design
    public string? PrimaryColor { get; set; }
    public string? SecondaryColor { get; set; }
    public bool HasWatermark { get; set; }

    // Foreign keys
    /// <summary>
    /// Null until the template is linked to a training.
    /// </summary>
    public Guid? TrainingId { get; set; }
    public Guid? SignatureId { get; set; }
    public Guid UserId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    /// <summary>
    /// Inverse of Training.TrainingCertificate (keyed by Training.TrainingCertificateId).
    /// </summary>
    public Training? Training { get; set; }
    public Signature? Signature { get; set; }
}
