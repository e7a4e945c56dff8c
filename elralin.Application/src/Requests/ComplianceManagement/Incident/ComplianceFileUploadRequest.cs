/*
 * Pairs an uploaded form file with its document type. File stays null until it is assigned.
 */
using Microsoft.AspNetCore.Http;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class ComplianceFileUploadRequest
    {
        public DocumentTypeEnum DocumentType { get; set; }
        public IFormFile File { get; set; }
    }
}
