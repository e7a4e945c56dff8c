/*
 * Paged query for a user's policies, carrying search text, a PolicyStatus and a query type.
 */
using elralin.Application.Contracts;
using elralin.Domain.Entities;
using elralin.Shared.Enums.ComplianceManagement;
using System.ComponentModel;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;

public partial class GetUserPolicyRequest : PagedRequest
{
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public string? SearchQuery { get; set; } = string.Empty;
    public PolicyStatus PolicyStatus { get; set; }
    public GetUserPolicyRequestQueryType QueryType { get; set; }
}
