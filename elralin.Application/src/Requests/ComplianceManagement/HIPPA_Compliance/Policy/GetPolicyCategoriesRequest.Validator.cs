/*
 * Declares the two-member selector for policy-category lists and a validator for
 * GetPolicyCategoriesRequest that defines no rules.
 */
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy
{
    public partial class GetPolicyCategoriesRequest
    {
    }

    /// <summary>
    /// Only two members: All = 0 and Category = 1.
    /// </summary>
    public enum GetPolicyCategoriesRequestQueryType
    {
        All,

        Category
    }

    public class GetPolicyCategoriesRequestValidator : AbstractValidator<GetPolicyCategoriesRequest>
    {
        public GetPolicyCategoriesRequestValidator()
        {
        }
    }
}
