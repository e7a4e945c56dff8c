/*
 * Incident settings for an organization: the required fields as JSON text, whether compliance
 * officer review is required, and whether users can view submitted incidents.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    public class IncidentConfiguration : BaseEntity, IAggregateRoot, IAuditableEntity
    {
        /// <summary>
        /// The Organization navigation is typed User, so OrganizationId refers to a User row.
        /// </summary>
        [ForeignKey("Organization")]
        public Guid OrganizationId { get; set; }
        
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public string? RequiredFieldsJson { get; set; }
        public bool RequireComplianceOfficerReview { get; set; }
        /// <summary>
        /// New instances default to true here, while RequireComplianceOfficerReview defaults to
        /// false.
        /// </summary>
        public bool UsersCanViewSubmittedIncidents { get; set; } = true;
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        
        // Navigation Properties
        public User Organization { get; set; }
        public User User { get; set; }
    }
}
