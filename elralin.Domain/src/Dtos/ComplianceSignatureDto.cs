/*
 * Groups a company, a name, an optional time and an optional uploaded signature file.
 */
namespace elralin.Domain.Dtos;

using Microsoft.AspNetCore.Http;

public class ComplianceSignatureDto
{
    public string Company { get; set; }
    public string Name { get; set; }
    public DateTime? At { get; set; }
    public IFormFile? Signature { get; set; }
}
