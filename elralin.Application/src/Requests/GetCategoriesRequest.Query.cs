/*
 * Gives the partial GetCategoriesRequest its paging base and declares its field selector enum and
 * a validator that adds no rules beyond GetRequestValidator.
 */
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.Responses;
using elralin.Shared.Responses;
using elralin.Shared.Result;

using elralin.Application.CqrsAbstractions;

using elralin.Shared.Constants;

namespace elralin.Application.Requests;

public partial class GetCategoriesRequest : PaginatedQueryRequestBase
{
}

/// <summary>
/// Values follow declaration order, starting at All = 0.
/// </summary>
public enum GetCategoriesRequestQueryType
{
    All,
    CategoryName,
    CreatedBy,
    CreatedAt
}

public class GetCategoriesRequestValidator : GetRequestValidator<GetCategoriesRequest>
{
    public GetCategoriesRequestValidator()
    {
    }
}
