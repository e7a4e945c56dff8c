/*
 * Font settings alone, the same three strings a certificate coordinate holds.
 */
namespace elralin.Domain.Entities.CertificateAggregate
{
   public class CertificateCoordinateFont
    {
        public string FontColor { get; set; }
        public string FontSize { get; set; }
        public string FontType { get; set; }
    }
}
