/*
 * Defines a paged query for officer appointments narrowed by an OfficerRole value, with the role
 * enum and a validator that adds no rules to its GetRequestValidator base.
 */
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public class GetOfficerAppointmentRequest: PaginatedQueryRequestBase
    {
        /// <summary>
        /// Not nullable, so an omitted role arrives as All, the enum's zero value.
        /// </summary>
        public OfficerRoleEnum OfficerRole { get; set; }
    }

    public enum OfficerRoleEnum
    {
        All,

        ComplianceOfficer,

        SecurityOfficer,

        PrivacyOfficer
    }

    public class GetOfficerAppointmentRequestValidator : GetRequestValidator<GetOfficerAppointmentRequest>
    {
        public GetOfficerAppointmentRequestValidator()
        {
        }
    }
}
