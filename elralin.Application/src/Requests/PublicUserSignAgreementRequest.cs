/*
 * Input for a public user signing an agreement: the agreement id, the uploaded signature, the
 * signing time and the final document file.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public class PublicUserSignAgreementRequest
    {
        public Guid Id { get; set; }
        public IFormFile PublicUserSignature { get; set; } = null!;
        public DateTime SignedAt { get; set; }
        public IFormFile FinalDoc { get; set; } = null!;
    }
}
