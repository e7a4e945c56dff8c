using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;


namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy
{
    /// <summary>
    /// Paged query over attestation campaigns with their progress counts.
    /// </summary>
    public class GetHippaAttestationsRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetHippaAttestationsResponse>>
    {
        public GetHippaAttestationsRequestQueryType? QueryType { get; set; }
    }

    /// <summary>
    /// Progress is split into users and reviewed, so each count can be searched separately.
    /// </summary>
    public enum GetHippaAttestationsRequestQueryType
    {
        All,
        PolicyName,
        ProgressUsers,
        ProgressReviewed,
        CreatedBy,
        CreatedAt,
        Type
    }

    /// <summary>
    /// Only the inherited base rules apply to this list.
    /// </summary>
    public class GetHippaAttestationsRequestValidator : GetRequestValidator<GetHippaAttestationsRequest>
    {
        public GetHippaAttestationsRequestValidator()
        {
        }
    }
}
