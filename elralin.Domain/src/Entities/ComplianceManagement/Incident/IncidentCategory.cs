/*
 * Named incident category with an assignee type and links to its creator and a user.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    public class IncidentCategory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string Category { get; set; }
        /// <summary>
        /// These attributes pair the two User keys with their own navigations.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }    
        /// <summary>
        /// The assignee type uses TrainingAssigneeTypeEnum from the training enums, not a
        /// compliance enum.
        /// </summary>
        public TrainingAssigneeTypeEnum AssigneeType { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public User CreatedBy { get; set; }
        public User User { get; set; }
        
    }
}
