/*
 * Adds Type and a comma-separated RiskLevels string to the partial GetRemediationsRequest, plus
 * its field selector enum and a FluentValidation validator that holds no rules.
 */
using elralin.Application.Abstractions;
using FluentValidation;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public partial class GetRemediationsRequest
{
    public int Type { get; set; }

    // Ex: "10,20,30" or "20,30"
    public string? RiskLevels { get; set; }
}

public enum GetRemediationsQueryType
{
    All,
    Title,
    Category,
    Status,
    AssignedTo,
    DueDate
}

/// <summary>
/// Because it has no rules, validating through this class reports no errors, and RiskLevels is not
/// parsed or checked here.
/// </summary>
public class GetRemediationsRequestValidator : AbstractValidator<GetRemediationsRequest>
{
    public GetRemediationsRequestValidator()
    {
    }
}
