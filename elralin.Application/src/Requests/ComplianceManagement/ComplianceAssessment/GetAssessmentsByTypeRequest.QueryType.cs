/*
 * Adds an integer Type and a field selector enum to the partial GetAssessmentsByTypeRequest.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public partial class GetAssessmentsByTypeRequest
{
    /// <summary>
    /// Plain int with no range check in this file; it is zero if a caller omits it.
    /// </summary>
    public int Type { get; set; }
}

public enum GetAssessmentsByTypeQueryType
{
    All,
    AssessmentId,
    Status,
    Type,
    CreatedAt,
    CompletedBy
}
