/*
 * The font settings plus the coordinate type, with no position or certificate link.
 */
using System;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.CertificateAggregate
{
   public class CertificateCoordinateFontWithType : CertificateCoordinateFont
    {
        public CertificateCoordinateType Type { get; set; }
    }
}
