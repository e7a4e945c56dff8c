/*
 * Gives one signature's id and its stored path.
 */
using System;

namespace elralin.Application.Responses.CertificateResponses
{
    public class SignatureDetailResponse
    {
        public Guid Id { get; set; }
        public string Path { get; set; }
    }
}
