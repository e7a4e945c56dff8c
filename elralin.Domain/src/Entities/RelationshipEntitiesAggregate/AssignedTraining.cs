/*
 * Holds one training assigned to one user by another, with the training version, timing,
 * attestation and signature, scoring and retake settings, progress, watermark and expiry. It also
 * carries the status, progress and timing of an assigned assessment in its own fields; nothing in
 * this class keeps those in step with the AssignedAssessment rows. Its modules and its certificate
 * hang off it as navigation properties.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssignedTraining : BaseEntity,IAuditableEntity
{
    public string Version { get; set; }
    public DateTime? AssignedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public DateTime? AttestedAt { get; set; }
    public AttestationStatusEnum AttestationStatus { get; set; }
    public string? SignaturePath { get; set; }
    public string TimeTaken { get; set; }
    public double PassingPercentage { get; set; } = 0;
    public int MaxAttemptCount { get; set; } = 0;
    public bool IsCertExpirationEnabled { get; set; } = true;
    public string? RetakeDelay { get; set; }
    public int CurrentAttemptCount { get; set; } = 0;
    public int TotalScore { get; set; } = 0;
    public int ObtainedScore { get; set; } = 0;
    [Column(TypeName = "nvarchar(100)")]
    public TrainingProgressStatus ProgressStatus { get; set; }
    /// <summary>
    /// Kept apart from the ProgressStatus enum; nothing here keeps the two consistent.
    /// </summary>
    [Column(TypeName = "nvarchar(100)")]
    public string? ProgressStatusString { get; set; }
    [Column(TypeName = "nvarchar(100)")]
    public AssessmentStatusEnum? TrainingStatus { get; set; }
    /// <summary>
    /// Has no column attribute, unlike TrainingStatus, so it takes the default mapping for its
    /// type.
    /// </summary>
    public AssessmentStatusEnum? AssignedAssessmentStatus { get; set; }
    public TrainingProgressStatus? AssignedAssessmentProgressStatus { get; set; }
    public DateTime? AssignedAssessmentCompletedAt { get; set; }
    public DateTime? AssignedAssessmentStartedAt { get; set; }
    public string? AssignedAssessmentTimeTaken { get; set; }
    public string? WaterMarkText { get; set; }
    public bool IsExpired { get; set; } = false;

    //Foreign Keys
    public Guid TrainingId { get; set; }
    public Guid AssignedToId { get; set; }
    public Guid AssignedById { get; set; }
    
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt {get;set;}
    
    //Navigation Properties
    public Training Training { get; set; }  
    /// <summary>
    /// Two navigations lead to User; EF Core pairs each with its key by name, AssignedTo with
    /// AssignedToId and AssignedBy with AssignedById.
    /// </summary>
    public User AssignedTo { get; set; }  
    public User AssignedBy { get; set; }  
    public ICollection<AssignedTrainingModule>? AssignedModules { get; set; }
    public AssignedTrainingCertificate AssignedTrainingCertificate { get; set; }
}
