/*
 * Certificate design owned by a user: text, colors, logo and path, an optional signature, and a
 * set of coordinates that place items on the certificate.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;
using System.Collections.Generic;

namespace elralin.Domain.Entities.CertificateAggregate
{
    public class Certificate : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? Name { get; set; }
        public string? SubText { get; set; }
        public string? PresentationPhrase { get; set; }
        public string? Description { get; set; }
        public string? Path { get; set; }
        public string? Logo { get; set; }
        /// <summary>
        /// Both flags start false when a certificate is constructed, so a new design is neither
        /// marked new nor watermarked until they are set.
        /// </summary>
        public bool IsNewCertificate { get; set; } = false;
        public string? PrimaryColor { get; set; }
        public string? SecondaryColor { get; set; }
        public bool hasWatermark { get; set; } = false;
        /// <summary>
        /// Nullable: a certificate can exist with no signature, which leaves Signature null.
        /// </summary>
        public Guid? SignatureId { get; set; }
        public Guid UserId { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; } 

        public ICollection<CertificateCoordinate> Coordinates { get; set; }

        public Signature? Signature { get; set; }
        public User User { get; set; }
    }
}
