/*
 * Paged query for attestation tracking records, with optional policy, user, date-range and search
 * filters plus a query type; the class is declared partial.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public partial class GetAttestationTrackingsRequest : PagedRequest
    {
        public Guid? PolicyId { get; set; }
        public Guid? UserId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public string? SearchQuery { get; set; }
        public GetAttestationTrackingsQueryType QueryType { get; set; }
    }
}
