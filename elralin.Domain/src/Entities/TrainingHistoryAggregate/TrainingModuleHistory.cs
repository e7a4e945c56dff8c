using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of a training module within a training,
    /// capturing title, content, assessments, and related data at a specific time.
    /// </summary>
    public class TrainingModuleHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Original module ID from the source TrainingModule.
        /// </summary>
        public Guid SourceModuleId { get; set; }

        /// <summary>
        /// Foreign key linking to the parent training history.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// Title of the training module.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Sequential order/index of the module within the training.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Main content of the module (e.g., text, HTML).
        /// </summary>
        public string MainContent { get; set; }

        /// <summary>
        /// Optional assessment history tied to this module.
        /// </summary>
        public Guid? AssessmentHistoryId { get; set; }

        /// <summary>
        /// Permission flag to allow copying content.
        /// </summary>
        public bool CanCopy { get; set; }

        /// <summary>
        /// Permission flag to allow text-to-speech reading.
        /// </summary>
        public bool CanReadAloud { get; set; }

        /// <summary>
        /// Flag indicating if a watermark is applied over the content.
        /// </summary>
        public bool HasWatermark { get; set; }

        /// <summary>
        /// Timestamps of the module snapshot row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;
        /// <summary>
        /// Null when AssessmentHistoryId is not set.
        /// </summary>
        public AssessmentHistory? ModuleAssessment { get; set; }
        /// <summary>
        /// Only the attachments and links whose TrainingModuleHistoryId matches this module;
        /// training-level ones are reached through TrainingHistory.
        /// </summary>
        public ICollection<ContentAttachmentHistory> ContentAttachments { get; set; }
        public ICollection<EmbedLinkHistory> EmbedLinks { get; set; }
    }
}
