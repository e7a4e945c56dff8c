/*
 * Adds search text and a search column to the paged policy category query.
 */
using System.ComponentModel;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public partial class GetPolicyCategoriesRequest: PagedRequest
{
    public string? SearchQuery { get; set; }
    /// <summary>
    /// An omitted value becomes All, the zero member.
    /// </summary>
    public GetPolicyCategoriesRequestQueryType QueryType { get; set; }
}
