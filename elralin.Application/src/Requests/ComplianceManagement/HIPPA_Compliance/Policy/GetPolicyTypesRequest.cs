/*
 * Adds search text and a search column to the paged policy type query.
 */
using System.ComponentModel;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public partial class GetPolicyTypesRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    /// <summary>
    /// An omitted value becomes All, the zero member.
    /// </summary>
    public GetPolicyTypesRequestQueryType QueryType { get; set; }
}
