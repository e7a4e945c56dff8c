/*
 * Describes the paged department-list query: the request carries an optional QueryType selector
 * taken from the enum below, and its validator contributes no rules of its own.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.AdminRequests.DepartmentRequests;

public class GetDepartmentListRequest : PaginatedQueryRequestBase
{
    public GetDepartmentListRequestQueryType? QueryType { get; set; }
}

public enum GetDepartmentListRequestQueryType
{
    All,
    Department,
    Teams,
    CreatedBy,
    CreatedAt
}

public class GetDepartmentListRequestValidator : GetRequestValidator<GetDepartmentListRequest>
{
    /// <summary>
    /// Empty constructor, so any checks on this request come from the GetRequestValidator base.
    /// </summary>
    public GetDepartmentListRequestValidator()
    {
    }
}
