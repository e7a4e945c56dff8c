using System.ComponentModel;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public class GetPolicyTypesRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public GetPolicyTypesRequestQueryType QueryType { get; set; }
}
public enum GetPolicyTypesRequestQueryType
{
    /// <summary>
    /// This is the zero member, so All is used when QueryType is omitted.
    /// </summary>
    [Description("All")]
    All,
    IsPublished,
    IsDraft,
    ActiveType,
}
