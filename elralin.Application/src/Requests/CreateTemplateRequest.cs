/*
 * Holds the input for creating a template: title and body text, an optional PDF upload, an upload
 * type, a category id and an optional sender signature with its signing time.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;

namespace elralin.Application.Requests
{
    public class CreateTemplateRequest {
        public string Title { get; set; } = null!;
        public string Body { get; set; } = null!;
        public IFormFile? PdfFile { get; set; }
        public ServiceProviderUploadTypeEnum Type { get; set; }
        public Guid ServiceProviderCategoryId { get; set; }
        public IFormFile? SenderSignature { get; set; }
        public DateTime? SenderSignedAt { get; set; }
    }

}
