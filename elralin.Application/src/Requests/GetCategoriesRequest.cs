/*
 * The part of the categories request that carries a GetCategoriesRequestQueryType value; it holds
 * data only.
 */
using FluentValidation;
using elralin.Application.Contracts;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public partial class GetCategoriesRequest
    {
        public GetCategoriesRequestQueryType QueryType { get; set; }
    }
}
