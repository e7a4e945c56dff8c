/*
 * Signature image path owned by a user; a certificate can point to one through its optional
 * SignatureId.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.CertificateAggregate
{
    public class Signature : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Nullable, so a signature record can exist before any path is set.
        /// </summary>
        public string? Path { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }
    }
}
