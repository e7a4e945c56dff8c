using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of an embedded link associated with a training or module,
    /// capturing link metadata at the time of recording.
    /// </summary>
    public class EmbedLinkHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Original ID of the embed link record this history belongs to.
        /// </summary>
        public Guid SourceEmbedLinkId { get; set; }

        /// <summary>
        /// ID of the training history entity this link belongs to.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// ID of the training module history entity if the link is attached at module level.
        /// </summary>
        public Guid? TrainingModuleHistoryId { get; set; }

        /// <summary>
        /// The URL or web address of the embedded resource.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// The title or display name for the embedded link.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Audit timestamps of this snapshot row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;

        /// <summary>
        /// Explicit key mapping; null means the link belongs to the training rather than to a
        /// module.
        /// </summary>
        [ForeignKey("TrainingModuleHistoryId")]
        public TrainingModuleHistory? TrainingModuleHistory { get; set; }
    }
}
