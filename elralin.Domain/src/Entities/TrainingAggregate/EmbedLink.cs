using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingAggregate
{
    /// <summary>
    /// A live embedded link on a module; EmbedLinkHistory copies it and can also attach at training
    /// level.
    /// </summary>
    public class EmbedLink : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// The URL or web address of the embedded resource
        /// </summary>
        public string Link { get; set; } = "";

        /// <summary>
        /// Defaults to empty text rather than null, unlike the nullable Title on the history copy.
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Always tied to one module; the live link has no training-level option.
        /// </summary>
        public Guid TrainingModuleId { get; set; } // Foreign Key
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // Navigation property (optional, if you want to join)
        public TrainingModule TrainingModule { get; set; } = null!;
    }
}
