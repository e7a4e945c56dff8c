/*
 * Input for updating an agreement: id, title, agreement type, provider, body, optional PDF and
 * sender signature, a draft flag and a recipient email; no validation is attached.
 */
using elralin.Shared.Messages;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;

namespace elralin.Application.Requests
{
    public class UpdateAgreementRequest
    {
        public Guid Id { get; set; }
        public string Title { get; set; } = null!;
        public AgreementTypeEnum Type { get; set; }
        public Guid ServiceProviderId { get; set; }
        public string Body { get; set; } = null!;
        public IFormFile? PdfFile { get; set; }
        /// <summary>
        /// This is separate from Type: this value is the upload type, while Type is the agreement
        /// type.
        /// </summary>
        public ServiceProviderUploadTypeEnum UploadType { get; set; }
        public IFormFile? SenderSignature { get; set; }
        public DateTime? SenderSignedAt { get; set; }
        public bool IsDraft { get; set; }
        public string RecipientEmail { get; set; }
    }
}
