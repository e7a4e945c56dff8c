using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingAggregate;

/// <summary>
/// A live training; TrainingHistory copies its fields into versioned snapshots.
/// </summary>
public class Training : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    /// <summary>
    /// Version label of the current content, e.g. "v1.0".
    /// </summary>
    public string? Version { get; set; }
    public string Title { get; set; }
    public string? Description { get; set; }
    public string? Duration { get; set; }
    public string? CoverImage { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public TrainingCategoryEnum Category { get; set; }

    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public TrainingAssigneeTypeEnum? AssigneeType { get; set; }

    public bool? HasCertificate { get; set; }
    public bool? HasAttestation { get; set; }
    public string? AttestationText { get; set; }

    public bool CanCopy { get; set; }
    public bool HasWatermark { get; set; }
    public bool CanReadAloud { get; set; }
    public bool IsTrainingDownloadEnabled { get; set; }
    public bool IsCertificateAttestationDownloadEnabled { get; set; }

    /// <summary>
    /// No default is set, so a training that is neither draft nor scheduled reads as Published (0).
    /// </summary>
    [Column(TypeName = "nvarchar(100)")]
    public TrainingStatusEnum Status { get; set; }

    /// <summary>
    /// Computed by the database from Status (see DatabaseContext); never written by EF.
    /// </summary>
    [Column(TypeName = "nvarchar(100)")]
    public string? StatusString { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public TrainingInitiatedTypeEnum InitiatedType { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public TrainingProgressStatus ProgressStatus { get; set; }

    public DateTime? ScheduledAt { get; set; }

    // Foreign keys
    public Guid UserId { get; set; }
    public Guid CreatedById { get; set; }
    public Guid? UpdatedById { get; set; }
    public Guid? AssessmentId { get; set; }
    public Guid? CertificateId { get; set; }
    public Guid? TrainingCertificateId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public User User { get; set; } = null!;
    public User CreatedBy { get; set; } = null!;
    public User? UpdatedBy { get; set; }
    public Assessment? Assessment { get; set; }
    public Certificate? Certificate { get; set; }
    public TrainingCertificate? TrainingCertificate { get; set; }
    /// <summary>
    /// Inverse of Reminder.Training (keyed by Reminder.TrainingId).
    /// </summary>
    public Reminder? Reminder { get; set; }
    /// <summary>
    /// Inverse of TrainingReminder.Training, named by its [InverseProperty].
    /// </summary>
    public TrainingReminder? TrainingReminder { get; set; }

    public ICollection<TrainingModule> Modules { get; set; } = new List<TrainingModule>();
    public ICollection<TrainingCategory> TrainingCategories { get; set; } = new List<TrainingCategory>();
    public ICollection<UserTraining> UserTrainings { get; set; } = new List<UserTraining>();
    public ICollection<TeamTraining> TeamTrainings { get; set; } = new List<TeamTraining>();
    public ICollection<DepartmentTraining> DepartmentTrainings { get; set; } = new List<DepartmentTraining>();
    public ICollection<LocationTraining> LocationTrainings { get; set; } = new List<LocationTraining>();
}
