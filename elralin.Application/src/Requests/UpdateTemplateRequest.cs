/*
 * Carries the edits for a template, with the PDF and sender signature as optional uploaded files,
 * so a form can leave either out.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;

namespace elralin.Application.Requests;

public class UpdateTemplateRequest
{
    public Guid Id { get; set; }
    public Guid ServiceProviderCategoryId { get; set; }
    public string Title { get; set; }
    public string Body { get; set; } 
    public IFormFile? PdfFile { get; set; } 
    public ServiceProviderUploadTypeEnum Type { get; set; }
    public IFormFile? SenderSignature { get; set; } 
    public DateTime? SenderSignedAt { get; set; } 
}
