using FluentValidation;
using elralin.Application.Contracts;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    /// <summary>
    /// Paged category search. QueryType chooses how SearchQuery is matched.
    /// </summary>
    public class GetCategoriesRequest : PagedRequest
    {
        public string? SearchQuery { get; set; }
        public GetCategoriesRequestQueryType QueryType { get; set; }
    }
}
