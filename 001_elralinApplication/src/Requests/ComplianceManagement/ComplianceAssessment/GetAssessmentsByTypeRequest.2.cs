using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

/// <summary>
/// Paged query for assessments of one kind, selected by the integer Type.
/// </summary>
public class GetAssessmentsByTypeRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetComplianceAssessmentResponse>>
{
    public int Type { get; set; }
    public GetAssessmentsByTypeQueryType? QueryType { get; set; }

    /// <summary>
    /// Uses the assessment-list filter enum, not GetAssessmentsByTypeQueryType, so both filter sets
    /// can reach the handler.
    /// </summary>
    public GetComplianceAssessmentRequestQueryType? MobileQueryType { get; set; }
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

/// <summary>
/// Validates GetComplianceAssessmentRequest rather than GetAssessmentsByTypeRequest, so this rule
/// runs against that type.
/// </summary>
public class GetAssessmentsByTypeRequestValidator : GetRequestValidator<GetComplianceAssessmentRequest>
{
    public GetAssessmentsByTypeRequestValidator()
    {
        // When search text is present, a specific column must be named, either by MobileQueryType
        // or by exactly one QueryTypes entry. All does not satisfy the rule in either case.
        RuleFor(req => req)
           .Must(req =>
               (req.MobileQueryType.HasValue && req.MobileQueryType.Value != GetComplianceAssessmentRequestQueryType.All)
               || (req.QueryTypes?.Length == 1 && req.QueryType.Value != GetComplianceAssessmentRequestQueryType.All))
           .When(req => !string.IsNullOrWhiteSpace(req.SearchText))
           .WithMessage(ErrorMessages.QueryTypeShouldProvide);
    }
}
