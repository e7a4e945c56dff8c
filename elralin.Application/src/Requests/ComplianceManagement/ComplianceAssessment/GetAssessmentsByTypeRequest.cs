/*
 * Paged query for assessments of one template, with optional search text and a filter mode;
 * nothing here validates it.
 */
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Contracts;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public partial class GetAssessmentsByTypeRequest : PagedRequest
{
    public Guid TemplateId { get; set; }
    public string SearchQuery { get; set; }

    /// <summary>
    /// Bound from the query key "filterBy", not "QueryType".
    /// </summary>
    [FromQuery(Name = "filterBy")]
    public GetAssessmentsByTypeQueryType QueryType { get; set; }
}
