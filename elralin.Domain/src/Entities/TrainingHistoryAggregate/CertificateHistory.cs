using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of a training certificate associated with a training,
    /// capturing certificate metadata and file details at the time of recording.
    /// </summary>
    public class CertificateHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Original Certificate ID reference
        /// </summary>
        public Guid SourceCertificateId { get; set; }

        /// <summary>
        /// The history of training this certificate belongs to.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// Title or name of the certificate (snapshot).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Optional subtitle or descriptive text (snapshot).
        /// </summary>
        public string? SubText { get; set; }

        /// <summary>
        /// Phrase or statement presented on the certificate (snapshot).
        /// </summary>
        public string? PresentationPhrase { get; set; }

        /// <summary>
        /// Additional description or remarks shown on the certificate, such as achievement details or criteria.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Certificate file path or template location (snapshot).
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Logo image path or reference included in the certificate (snapshot).
        /// </summary>
        public string? Logo { get; set; }

        /// <summary>
        /// These refer to the history row; the certificate text above stays as captured.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;
    }
}
