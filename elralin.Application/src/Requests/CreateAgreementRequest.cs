/*
 * Carries the inputs for creating an agreement for a given service provider from a PDF file or
 * body text, with an optional sender signature image and signing time.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;
using System;

namespace elralin.Application.Requests
{
    public class CreateAgreementRequest
    {
        public string Title { get; set; }
        public AgreementTypeEnum Type { get; set; }
        public Guid ServiceProviderId { get; set; }
        public string? Body { get; set; }
        public IFormFile PdfFile { get; set; }
        public ServiceProviderUploadTypeEnum UploadType { get; set; }

        public IFormFile? SenderSignature { get; set; }
        public DateTime? SenderSignedAt { get; set; }
        /// <summary>
        /// There is no initializer, so this is false when not supplied.
        /// </summary>
        public bool IsDraft { get; set; }
        public Guid? TemplateId { get; set; }

        public string? RecipientEmail { get; set; }
    }
}
