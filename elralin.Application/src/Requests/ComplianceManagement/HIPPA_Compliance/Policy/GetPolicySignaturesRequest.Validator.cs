/*
 * Pairs the partial GetPolicySignaturesRequest with a FluentValidation validator that has no
 * rules.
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
    public partial class GetPolicySignaturesRequest
    {
    }


    /// <summary>
    /// Without rules, Validate reports success for any request instance.
    /// </summary>
    public class GetPolicySignaturesRequestValidator : AbstractValidator<GetPolicySignaturesRequest>
    {
        public GetPolicySignaturesRequestValidator()
        {
        }
    }
}
