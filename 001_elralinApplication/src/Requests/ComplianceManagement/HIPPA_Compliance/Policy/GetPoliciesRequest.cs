using elralin.Application.Contracts;
using System.ComponentModel;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public class GetPoliciesRequest : PagedRequest
{
    /// <summary>
    /// SearchQuery starts empty rather than null, but a client can still send null explicitly.
    /// </summary>
    public string? SearchQuery { get; set; } = string.Empty;
    public PolicyEnum Policy { get; set; }
    public GetPoliciesRequestQueryType QueryType { get; set; }
}
public enum GetPoliciesRequestQueryType
{
    [Description("All")]
    AllPolicies,
    IsPublished,
    IsDraft,
    Attested,
    NotAttested
}
public enum PolicyEnum
{
    /// <summary>
    /// This is the zero member, so Policy defaults to All when omitted.
    /// </summary>
    [Description("All")]
    All,
    Policies,
    Procedures
}
