/*
 * Paged query for policies, carrying search text, a PolicyEnum value and a query type.
 */
using elralin.Application.Contracts;
using System.ComponentModel;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public partial class GetPoliciesRequest : PagedRequest
{
    /// <summary>
    /// Defaults to empty, so it is null only if a caller sets it to null.
    /// </summary>
    public string? SearchQuery { get; set; } = string.Empty;
    public PolicyEnum Policy { get; set; }
    public GetPoliciesRequestQueryType QueryType { get; set; }
}
