/*
 * Holds a two-party signing record with a sender side and a provider side, each with a company, a
 * name, a time and an optional link to a Signature, plus creator and user links. EntityId is the
 * key for the Policy navigation. Policy also carries its own optional ComplianceSignatureId, so
 * the two entities reference each other through separate keys.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class ComplianceSignature : BaseEntity, IAggregateRoot, IAuditableEntity
    {
        // Entity Identification
        [ForeignKey("Policy")]
        public Guid EntityId { get; set; }
        /// <summary>
        /// Plain int stored beside EntityId; no navigation is tied to it in this class.
        /// </summary>
        public int EntityTypeId { get; set; }

        // Sender Information
        public string? SenderCompany { get; set; }
        public string? SenderName { get; set; }
        public DateTime? SentAt { get; set; }
        /// <summary>
        /// The two Signature navigations need these attributes so EF Core knows which key fills
        /// which; both keys are nullable, so either side can be left without a signature.
        /// </summary>
        [ForeignKey("SenderSignature")]
        public Guid? SenderSignatureId { get; set; }

        // Provider Information
        public string? ProviderCompany { get; set; }
        public string? ProviderName { get; set; }
        public DateTime? ProvidedAt { get; set; }
        [ForeignKey("ProviderSignature")]
        public Guid? ProviderSignatureId { get; set; }

        // Audit Trail
        public DateTime? UpdatedAt { get; set; }
        
        public DateTime CreatedAt { get; set; }
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        public User CreatedBy { get; set; }
        public User User { get; set; }
        
        // Navigation Properties
        public Signature SenderSignature { get; set; }
        public Signature ProviderSignature { get; set; }
        public Policy Policy { get; set; }
    }
}
