/*
 * Defines a user's paged certificate query, typed to return a PagedResult of
 * GarroReningCertificateListResponse, with a tab status filter, an optional field selector and a
 * validator that adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Requests.UserRequests.Retake;
using elralin.Application.Responses;
using elralin.Application.Responses.CertificateResponses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.UserRequests.CertificateRequest;

public class GetCertificatesRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GarroReningCertificateListResponse>>
{
    /// <summary>
    /// Initialized to Active, so an unset filter carries Active rather than All, the zero value.
    /// </summary>
    public CertificateStatusFilter TabStatusFilterBy { get; set; } = CertificateStatusFilter.Active;
    public GetCertificatesQueryType? QueryType { get; set; }
}

public enum GetCertificatesQueryType
{
    All,
    TrainingName,
}

public enum CertificateStatusFilter
{
    All,
    Active,
    Expired,
    Revoked
}

public class GetCertificatesRequestValidator : GetRequestValidator<GetCertificatesRequest>
{
    public GetCertificatesRequestValidator()
    {
    }
}
