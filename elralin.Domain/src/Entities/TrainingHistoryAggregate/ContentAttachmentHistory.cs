using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of a content attachment associated with a training or module,
    /// capturing file metadata and security settings at the time of recording.
    /// </summary>
    public class ContentAttachmentHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Original ID of the source ContentAttachment entity.
        /// </summary>
        public Guid SourceContentAttachmentId { get; set; }

        /// <summary>
        /// Foreign key to the history of training this content belongs to.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// Optional link to the history of training module this content belongs to.
        /// </summary>
        public Guid? TrainingModuleHistoryId { get; set; }

        /// <summary>
        /// Original file name or title of the attached content (snapshot).
        /// </summary>
        public string? ContentFileName { get; set; }

        /// <summary>
        /// Full or relative file path or URL of the content (snapshot).
        /// </summary>
        public string? ContentPath { get; set; }

        /// <summary>
        /// Indicates whether this content can be printed by the user.
        /// </summary>
        public bool CanPrint { get; set; }

        /// <summary>
        /// Indicates whether the content can be downloaded by the user.
        /// </summary>
        public bool CanDownload { get; set; }

        /// <summary>
        /// Size of the file (e.g., "10MB", "1024KB").
        /// </summary>
        public string? Size { get; set; }

        /// <summary>
        /// File extension type, such as ".pdf", ".docx", ".mp4".
        /// </summary>
        public string? ExtensionType { get; set; }

        /// <summary>
        /// Indicates whether this attachment is the main content for the associated training module.
        /// </summary>
        public bool IsMainContentAttachment { get; set; }

        /// <summary>
        /// Audit timestamps of this snapshot row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;
        /// <summary>
        /// Null for training-level attachments, where TrainingModuleHistoryId is not set.
        /// </summary>
        public TrainingModuleHistory? TrainingModuleHistory { get; set; }
    }
}
