/*
 * Pairs the partial GetHippaAttestationsRequest with a FluentValidation validator.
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
    public partial class GetHippaAttestationsRequest
    {
    }


    /// <summary>
    /// No rules are defined, so validation through this class succeeds for any request instance.
    /// </summary>
    public class GetHippaAttestationsRequestValidator : AbstractValidator<GetHippaAttestationsRequest>
    {
        public GetHippaAttestationsRequestValidator()
        {
        }
    }
}
