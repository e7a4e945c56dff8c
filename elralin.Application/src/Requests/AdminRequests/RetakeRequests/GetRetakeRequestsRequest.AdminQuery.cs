/*
 * Defines the admin's paged query over retake requests, typed to return a PagedResult of
 * RetakeRequestsResponse, with a status filter, an optional field selector and a validator that
 * adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Requests.UserRequests.Retake;
using elralin.Application.Responses.AdminResponses.RetakeResponses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.AdminRequests.RetakeRequests;

public class AdminGetRetakeRequestsRequest : PaginatedQueryRequestBase, IQuery<PagedResult<RetakeRequestsResponse>>
{
    /// <summary>
    /// Initialized to Pending, so a request that never sets it carries Pending rather than All, the
    /// enum's zero value.
    /// </summary>
    public RetakeStatusFilter StatusFilterBy { get; set; } = RetakeStatusFilter.Pending;
    public AdminGetRetakeRequestsQueryType? QueryType { get; set; }
}

public enum AdminGetRetakeRequestsQueryType
{
    All,
    TraineeName,
    RequestReason,
    Score,
    Type,
    LastAttemptedAt
}

public enum RetakeStatusFilter
{
    All,
    Pending,
    Approved,
    Denied
}

public class AdminGetRetakeRequestsRequestValidator : GetRequestValidator<AdminGetRetakeRequestsRequest>
{
    public AdminGetRetakeRequestsRequestValidator()
    {
    }
}
