/*
 * Paged query for attestation listings, with optional search text and a query type.
 */
using System.ComponentModel;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public partial class GetHippaAttestationsRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public GetHippaAttestationsRequestQueryType QueryType { get; set; }
}
public enum GetHippaAttestationsRequestQueryType
{
    /// <summary>
    /// As the first member, AllAttestations has value 0 and is the default for QueryType; its
    /// Description attribute labels it "All".
    /// </summary>
    [Description("All")]
    AllAttestations,
    Attested,
    NotAttested,
    Policy,
}
