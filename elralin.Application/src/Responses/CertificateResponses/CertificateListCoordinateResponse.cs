/*
 * Gives one certificate element's type and its X and Y position as doubles.
 */
using System;

namespace elralin.Application.Responses.CertificateResponses
{
    public class CertificateListCoordinateResponse
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
    }
}
