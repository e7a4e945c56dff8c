/*
 * Reports an uploaded file's path, name and document type; values are set only at initialization,
 * and path and name may be null.
 */
using elralin.Application.Requests.ComplianceManagement.Incident;

namespace elralin.Application.Responses.ComplianceManagement;

public record UploadFileResponse
{
    public string? UploadedFilePath { get; init; }
    public string? UploadedFileName { get; init; }
    public DocumentTypeEnum DocumentType { get; init; }
}
