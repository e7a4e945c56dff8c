/*
 * Placement of one typed item on a certificate, giving its X and Y position plus font color, size
 * and type, all kept as strings.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.CertificateAggregate
{
    public class CertificateCoordinate : BaseEntity , IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public CertificateCoordinateType Type { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public Guid CertificateId { get; set; }
        public Certificate Certificate { get; set; }
        public string FontColor { get; set; }
        /// <summary>
        /// Size is text, not a number, so any unit it carries is part of the string.
        /// </summary>
        public string FontSize { get; set; }
        public string FontType { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
