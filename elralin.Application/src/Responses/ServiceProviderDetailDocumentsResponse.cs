namespace elralin.Application.Responses;

/// <summary>
/// A document uploaded for a service provider, as listed in its detail.
/// </summary>
public class ServiceProviderDetailDocumentsResponse
{
    public Guid Id { get; set; }
    public string? FileName { get; set; }
    public string? FilePath { get; set; }
    public string? FileType { get; set; }
    public string? DocumentType { get; set; }
    public DateTime CreatedAt { get; set; }
}
