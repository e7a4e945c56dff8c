/*
 * Lists one signature by its id and stored path.
 */
using System;

namespace elralin.Application.Responses.CertificateResponses
{
    public class SignatureListResponse
    {
        public Guid Id { get; set; }
        public string Path { get; set; }
    }
}
