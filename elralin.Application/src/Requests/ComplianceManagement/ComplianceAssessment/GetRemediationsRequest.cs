/*
 * Paged query whose filters are all optional and unvalidated; each nullable filter stays null when
 * it is not supplied.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public partial class GetRemediationsRequest : PagedRequest
{
    public ComplianceRemediationCategory? Category { get; set; }
    public ComplianceRemediationStatus? Status { get; set; }
    public ComplianceRemediationRiskWeight? RiskWeight { get; set; }
    public Guid? SourceAssessmentId { get; set; }
    public string SearchQuery { get; set; }
    /// <summary>
    /// Not nullable, so when absent it takes the enum's zero value.
    /// </summary>
    public GetRemediationsQueryType QueryType { get; set; }
}
