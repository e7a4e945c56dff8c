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
    /// Paged query over policy signatures, searchable by sender or provider, company or person.
    /// </summary>
    public class GetPolicySignaturesRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetPolicySignatureResponse>>
    {
        public GetPolicySignaturesRequestQueryType? QueryType { get; set; }
    }

    /// <summary>
    /// Sender and provider each offer a company column and a name column.
    /// </summary>
    public enum GetPolicySignaturesRequestQueryType
    {
        All,
        SenderCompany,
        SenderName,
        ProviderCompany,
        ProviderName
    }

    /// <summary>
    /// Only the inherited base rules apply to this list.
    /// </summary>
    public class GetPolicySignaturesRequestValidator : GetRequestValidator<GetPolicySignaturesRequest>
    {
        public GetPolicySignaturesRequestValidator()
        {
        }
    }
}
