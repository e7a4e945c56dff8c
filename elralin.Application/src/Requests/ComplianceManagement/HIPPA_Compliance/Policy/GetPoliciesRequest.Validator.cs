/*
 * Declares the field selector for policy lists, a Published/Draft policy enum, and a validator for
 * GetPoliciesRequest that defines no rules.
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
    public partial class GetPoliciesRequest
    {
    }

    public enum GetPoliciesRequestQueryType
    {
        All,
        PolicyName,
        PolicyCategory,
        PolicyType,
        Progress,
        CreatedBy,
        CreatedAt,
        Type,
        AssignedTo,
        Status,
        LinkedAssessment
    }

    /// <summary>
    /// Published is listed first, so it is the zero value and the default for an unset field of
    /// this type.
    /// </summary>
    public enum PolicyEnum
    {
        Published,
        Draft
    }

    public class GetPoliciesRequestValidator : AbstractValidator<GetPoliciesRequest>
    {
        public GetPoliciesRequestValidator()
        {
        }
    }
}
