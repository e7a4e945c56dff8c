/*
 * Carries one certificate element's kind, its X and Y position, and its font colour, size and type
 * as plain strings.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Requests.CertificateRequests;
public class CertificateCoordinateRequest
{
    public CertificateCoordinateType Type { get; set; }
    public double PositionX { get; set; }
    public double PositionY { get; set; }
    
    public string FontColor {get; set;}
    public string FontSize {get; set;}
    public string FontType {get; set;}
}
