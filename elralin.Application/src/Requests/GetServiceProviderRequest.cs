/*
 * Paged service provider request that adds optional search text and a query type enum value.
 */
using FluentValidation;
using elralin.Application.Contracts;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public partial class GetServiceProviderRequest : PagedRequest
    {
        public string? SearchQuery { get; set; }
        public GetServiceProviderRequestQueryType QueryType { get; set; }
    }
}
