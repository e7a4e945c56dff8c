/*
 * Declares the field selector enum for attestation-tracking lists and a FluentValidation validator
 * for GetAttestationTrackingsRequest that defines no rules.
 */
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public partial class GetAttestationTrackingsRequest
    {
    }

    /// <summary>
    /// Values follow declaration order, starting at All = 0.
    /// </summary>
    public enum GetAttestationTrackingsQueryType
    {
        All,
        Policy,
        User,
        Date,
    }

    public class GetAttestationTrackingsRequestValidator : AbstractValidator<GetAttestationTrackingsRequest>
    {
        public GetAttestationTrackingsRequestValidator()
        {
        }
    }
}
