using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of a training reminder, capturing notification
    /// settings and recurrence details at a specific time.
    /// </summary>
    public class TrainingReminderHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Original reminder ID from the source TrainingReminder.
        /// </summary>
        public Guid SourceReminderId { get; set; }

        /// <summary>
        /// Foreign key linking to the parent training history.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// Notification method used for the reminder snapshot.
        /// </summary>
        public string NotificationMethod { get; set; } = "Email";

        /// <summary>
        /// Recurrence pattern for repeated reminders (e.g., weekly, monthly).
        /// </summary>
        public string? RecurrencePattern { get; set; }

        /// <summary>
        /// Additional description or notes for the reminder.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Timestamps of the reminder snapshot row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;
    }
}
