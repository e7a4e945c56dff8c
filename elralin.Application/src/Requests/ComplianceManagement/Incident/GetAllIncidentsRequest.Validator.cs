/*
 * Declares the field selector for the full incident list, a DocumentTypeEnum that tells incidents
 * from policies, and a validator for GetAllIncidentsRequest that has no rules.
 */
using elralin.Application.Abstractions;
using FluentValidation;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public partial class GetAllIncidentsRequest
    {
    }

    public enum GetAllIncidentsRequestQueryType
    {
        All,
        IncidentNo,
        DateReported,
        ReportedBy,
        Title,
        Status
    }

    /// <summary>
    /// Incident is the zero value, so an unset field of this type reads as Incident.
    /// </summary>
    public enum DocumentTypeEnum
    {
        Incident,
        Policy
    }

    public class GetAllIncidentsRequestValidator : AbstractValidator<GetAllIncidentsRequest>
    {
        public GetAllIncidentsRequestValidator()
        {
        }
    }
}
