/*
 * Carries one compliance signature record for an entity: sender and provider names, companies,
 * times and signature ids, with the creating user and both signatures as domain entity objects.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Domain.Entities.CertificateAggregate;
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class ComplianceSignatureResponse
    {
        public Guid Id { get; set; }
        public Guid EntityId { get; set; }
        public EntityTypeEnum EntityType { get; set; }
        public string? SenderCompany { get; set; }
        public string? SenderName { get; set; }
        public DateTime SentAt { get; set; }
        public Guid SenderSignatureId { get; set; }
        public string? ProviderCompany { get; set; }
        public string? ProviderName { get; set; }
        public DateTime ProvidedAt { get; set; }
        public Guid ProviderSignatureId { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        /// <summary>
        /// Holds domain entities rather than flattened values, so serializing this response writes
        /// whatever those User and Signature objects expose.
        /// </summary>
        public User CreatedBy { get; set; }
        public string? PolicyName { get; set; }
        public Signature? SenderSignature { get; set; }
        public Signature? ProviderSignature { get; set; }
    }
}
