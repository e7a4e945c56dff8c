using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

/// <summary>
/// Paged query for remediation items of one assessment kind, given by the integer Type.
/// </summary>
public class GetRemediationsRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetRemediationResponse>>
{
    public int Type { get; set; }

    // Ex: "10,20,30" or "20,30"
    public string? RiskLevels { get; set; }

    public GetRemediationsQueryType? QueryType { get; set; }
}

public enum GetRemediationsQueryType
{
    All,
    Title,
    Category,
    Status,
    AssignedTo,
    DueDate
}

/// <summary>
/// Only the shared base rules apply. RiskLevels is not format-checked here.
/// </summary>
public class GetRemediationsRequestValidator : GetRequestValidator<GetRemediationsRequest>
{
    public GetRemediationsRequestValidator()
    {
    }
}
