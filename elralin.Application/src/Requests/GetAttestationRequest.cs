/*
 * Paged listing input for attestations, with optional free-text search and an optional query type
 * string.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests
{
    public class GetAttestationRequest : PagedRequest
    {
        public string? SearchQuery { get; set; }
        public string? QueryType { get; set; }
    }
}
