/*
 * Models a training reminder as an auditable aggregate root holding its delivery method,
 * recurrence text, timestamps, linked training and reminder settings.
 */
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ReminderAggregate
{
    public class TrainingReminder : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// New instances start with "Email" unless another value is assigned.
        /// </summary>
        public string NotificationMethod { get; set; } = "Email";
        public string RecurrencePattern { get; set; }
        public Guid TrainingId { get; set; }
        public string Description { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Pairs this navigation with Training's TrainingReminder property, so both sides map as
        /// one relationship.
        /// </summary>
        [InverseProperty("TrainingReminder")]
        public Training Training { get; set; }
        public ICollection<ReminderSetting> ReminderSettings { get; set; }
    }
}
