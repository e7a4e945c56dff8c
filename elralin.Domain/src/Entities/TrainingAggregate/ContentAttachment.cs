using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingAggregate
{
    /// <summary>
    /// Represents a file or external content attached to a training module,
    /// including metadata such as file name, size, type, and access permissions.
    /// </summary>
    public class ContentAttachment : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Original file name or title of the attached content.
        /// </summary>
        public string? ContentFileName { get; set; }

        /// <summary>
        /// Size of the file (e.g., "10MB", "1024KB").
        /// </summary>
        public string? Size { get; set; }

        /// <summary>
        /// File extension type, such as ".pdf", ".docx", ".mp4".
        /// </summary>
        public string? ExtensionType { get; set; }

        /// <summary>
        /// Full or relative file path or URL of the content.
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
        /// Indicates whether this attachment is the main content for the associated training module.
        /// </summary>
        public bool IsMainContentAttachment { get; set; }

        /// <summary>
        /// Reference to the parent training module.
        /// </summary>
        public Guid TrainingModuleId { get; set; }

        /// <summary>
        /// Timestamps of the live attachment; ContentAttachmentHistory copies its fields with these
        /// set separately.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingModule TrainingModule { get; set; } = null!;
    }
}
