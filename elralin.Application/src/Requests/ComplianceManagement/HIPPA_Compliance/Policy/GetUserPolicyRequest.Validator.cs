/*
 * Declares the field selector for a user's policy list and a validator for GetUserPolicyRequest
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
    public partial class GetUserPolicyRequest
    {
    }

    /// <summary>
    /// Values run in declaration order from All = 0 to Status = 3.
    /// </summary>
    public enum GetUserPolicyRequestQueryType
    {
        All,
        Policy,
        Category,
        Status,
    }

    public class GetUserPolicyRequestValidator : AbstractValidator<GetUserPolicyRequest>
    {
        public GetUserPolicyRequestValidator()
        {
        }
    }
}
