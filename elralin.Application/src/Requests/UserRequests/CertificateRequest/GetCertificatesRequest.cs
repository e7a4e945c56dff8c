/*
 * Extends the paged request with optional search text, query type and certificate status criteria.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.UserRequests.CertificateRequest;
public class GetCertificatesRequest : PagedRequest
{
    public string? SearchQuery {get; set; }
    public GetCertificatesQueryType? QueryType { get; set; }
    public CertificateStatusFilter? CertificateStatus { get; set; }
}
