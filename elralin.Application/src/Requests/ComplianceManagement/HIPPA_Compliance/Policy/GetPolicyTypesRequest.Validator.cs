/*
 * Declares the two-member selector for policy-type lists and a validator for GetPolicyTypesRequest
 * that defines no rules.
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
    public partial class GetPolicyTypesRequest
    {
    }

    /// <summary>
    /// All is 0 and Type is 1, following declaration order.
    /// </summary>
    public enum GetPolicyTypesRequestQueryType
    {
        All,

        Type
    }

    public class GetPolicyTypesRequestValidator : AbstractValidator<GetPolicyTypesRequest>
    {
        public GetPolicyTypesRequestValidator()
        {
        }
    }
}
