/*
 * Stores a certificate issued to a user for an assigned training: its text, design colours and
 * watermark, issue and expiry dates, the stored path of the generated file, and links to the
 * template certificate and an optional signature. Expiry is described both by ExpirationInDays and
 * by ExpirationDate, and IsCertExpirationEnabled also appears on AssignedTraining; this class does
 * not keep these in step.
 */
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssignedTrainingCertificate : BaseEntity, IAggregateRoot , IAuditableEntity , IMediaAttachmentable
{
    public string? Title { get; set; }
    public string? SubTitle { get; set; }
    public string? Description { get; set; }
    public int ExpirationInDays { get; set; }
    public bool IsCertExpirationEnabled { get; set; } = true;
    
    // Certificate Design
    public string? PrimaryColor { get; set; }
    public string? SecondaryColor { get; set; }
    public bool HasWatermark { get; set; }
    public string? WaterMarkText { get; set; }
    //Foreign Keys
    public Guid AssignedTrainingId { get; set; }
    public Guid TrainingCertificateId { get; set; }
    /// <summary>
    /// Nullable, so a certificate may have no signature; the Signature navigation is nullable to
    /// match.
    /// </summary>
    public Guid? SignatureId { get; set; }
    public Guid UserId { get; set; } 

    public DateTime? IssueDate { get; set; } 
    public DateTime? ExpirationDate { get; set; }
    
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    // Store the path to the generated certificate
    public string? CertificateStoragePath { get; set; }
    
    //Navigation Properties
    public User User { get; set; }
    public AssignedTraining AssignedTraining { get; set; }
    public TrainingCertificate TrainingCertificate { get; set; }
    public Signature? Signature { get; set; }
}
