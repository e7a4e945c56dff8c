/*
 * Pairs a training's id and name with the id of its certificate.
 */
using System;

namespace elralin.Application.Responses.CertificateResponses
{
    public class TrainingCertificateListResponse
    {
        public Guid TrainingId { get; set; }
        public string TrainingName { get; set; } = null!;
        public Guid CertificateId { get; set; }
    }
}
