/*
 * Binds a service provider id to a collection of uploaded document files.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;


namespace elralin.Application.Requests;

public class UploadServiceProviderDocRequest
{
    public Guid ServiceProviderId { get; set; }
    public ICollection<IFormFile> DocFiles { get; set; }
}
