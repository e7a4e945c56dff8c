/*
 * Policy record with name, detail text, progress text, a publication flag and an assignee type. It
 * is classed by a required PolicyCategory and an optional PolicyType. It may point to a
 * ComplianceDocument and a ComplianceSignature, and its user, team and department assignments are
 * held in three collections of link rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class Policy : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? PolicyName { get; set; }
        public string? PolicyDetail { get; set; }
        public PolicyAssigneeTypeEnum? AssigneeType { get; set; }
        public string? Progress { get; set; }
        /// <summary>
        /// The key is a required Guid, so every policy belongs to a category;
        /// PolicyCategory.Policies is the matching collection.
        /// </summary>
        [ForeignKey("PolicyCategory")]
        public Guid PolicyCategoryId { get; set; }
        /// <summary>
        /// The key is nullable, so a policy can exist without a PolicyType row.
        /// </summary>
        [ForeignKey("PolicyType")]
        public Guid? PolicyTypeId { get; set; }
        public bool IsPublished { get; set; }
        public DateTime? UpdatedAt { get; set; }
        
        public DateTime CreatedAt { get; set; }
        public bool IsUploadedDocument { get; set; }
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        [ForeignKey("ComplianceDocument")]
        public Guid? ComplianceDocumentId { get; set; }
        [ForeignKey("ComplianceSignature")]
        public Guid? ComplianceSignatureId { get; set; }
        /// <summary>
        /// This enum value is held separately from PolicyTypeId; nothing in this class keeps the
        /// two consistent.
        /// </summary>
        public PolicyTypes TypeId { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public User CreatedBy { get; set; }
        public User User { get; set; }
        public PolicyCategory PolicyCategory { get; set; }
        public PolicyType PolicyType { get; set; }
        public ComplianceDocument ComplianceDocument { get; set; }
        public ComplianceSignature ComplianceSignature { get; set; }
        /// <summary>
        /// These three collections have no initializer, so they are null on a new instance until
        /// they are assigned or loaded, unlike the list on PolicyCategory.
        /// </summary>
        public ICollection<PolicyUser> PolicyUsers { get; set; }
        public ICollection<PolicyTeam> PolicyTeams { get; set; }
        public ICollection<PolicyDepartment> PolicyDepartments { get; set; }
    }
}
