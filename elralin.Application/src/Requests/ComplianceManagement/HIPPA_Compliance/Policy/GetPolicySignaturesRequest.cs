/*
 * Paged query for policy signature listings, with optional search text and a query type.
 */
using System.ComponentModel;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public partial class GetPolicySignaturesRequest :PagedRequest
{
    public string? SearchQuery { get; set; }
    public GetPolicySignaturesRequestQueryType QueryType { get; set; }
}
public enum GetPolicySignaturesRequestQueryType
{
    /// <summary>
    /// This has value 0, so an omitted QueryType means AllPolicies; its Description attribute
    /// labels it "All".
    /// </summary>
    [Description("All")]
    AllPolicies,
    IsPublished,
    IsDraft,
    Archived,
    Active,
}
