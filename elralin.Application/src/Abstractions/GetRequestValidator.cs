using FluentValidation;

namespace elralin.Application.Abstractions;

/// <summary>
/// The rules every list request shares: a page number from 1 and a page size from 1 to 100.
/// </summary>
public abstract class GetRequestValidator<TRequest> : AbstractValidator<TRequest> where TRequest : PaginatedQueryRequestBase
{
    protected GetRequestValidator()
    {
        RuleFor(request => request.PageNumber).GreaterThanOrEqualTo(1);
        RuleFor(request => request.PageSize).InclusiveBetween(1, 100);
    }
}
