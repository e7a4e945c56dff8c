/*
 * Deadline attached to one incident, with a type, a due date, a completion state and an optional
 * count of affected individuals.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    public class IncidentDeadline : BaseEntity, IAggregateRoot, IAuditableEntity
    {
        [ForeignKey("Incident")]
        public Guid IncidentId { get; set; }
        
        public DeadlineTypeEnum DeadlineType { get; set; }
        public DateTime DeadlineDate { get; set; }
        /// <summary>
        /// CompletedDate and IsCompleted are set independently, and the class does not derive one
        /// from the other, so a row can read as completed with no date.
        /// </summary>
        public DateTime? CompletedDate { get; set; }
        public bool IsCompleted { get; set; }
        /// <summary>
        /// The count is nullable, so an unknown count is stored as null rather than 0.
        /// </summary>
        public int? AffectedIndividualCount { get; set; }
        
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        
        // Navigation Properties
        public Incident Incident { get; set; }
        public User User { get; set; }
    }
}
