/*
 * Adds an optional report-date string to the partial GetUserIncidentsRequest and checks that, when
 * it is present, it parses as a calendar date. It also declares a field selector enum and a status
 * filter enum.
 */
using elralin.Application.Abstractions;
using FluentValidation;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.Incident;

public partial class GetUserIncidentsRequest
{
    public string? ReportDateUtc { get; set; }
}

public enum GetUserIncidentsQueryType
{
    All,
    SubmittedAt,
    Category,
    ReferenceId,
    Title
}

public enum UserIncidentStatusFilterEnum
{
    All,
    Closed,
    Submitted,
    UnderReview,
}

public class GetUserIncidentsRequestValidator : AbstractValidator<GetUserIncidentsRequest>
{
    public GetUserIncidentsRequestValidator()
    {
        // Blank or whitespace text passes; otherwise DateOnly.TryParse, which uses the current
        // culture, must succeed, so text such as "abc" fails with the message below.
        RuleFor(req => req)
            .Must(req => string.IsNullOrWhiteSpace(req.ReportDateUtc)
                || DateOnly.TryParse(req.ReportDateUtc, out _))
            .WithMessage("Report Date is not a valid value.");
    }
}
