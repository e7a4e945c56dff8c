using System.ComponentModel;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public class GetPolicyCategoriesRequest: PagedRequest
{
    public string? SearchQuery { get; set; }
    public GetPolicyCategoriesRequestQueryType QueryType { get; set; }
}
public enum GetPolicyCategoriesRequestQueryType
{
    /// <summary>
    /// This is the zero member, so a request that omits QueryType gets All.
    /// </summary>
    [Description("All")]
    All,
    IsPublished,
    IsDraft,
    ActiveCategory,
}
