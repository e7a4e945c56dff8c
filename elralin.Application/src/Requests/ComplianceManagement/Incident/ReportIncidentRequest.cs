/*
 * Holds an incident report and its FluentValidation rules. ValidateAsync hands the request to
 * LazyValidator with ReportIncidentRequestValidator and stores the outcome in the inherited
 * ValidationResult, so callers must await it before reading that result.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident;

public class ReportIncidentRequest : BaseRequestWithValidation
{
    public IncidentTypeEnum IncidentType { get; set; }
    public DateTime DateOfIncident { get; set; }
    public string Title { get; set; }
    public IncidentCategoryEnum Category { get; set; }
    public string IncidentDetail { get; set; }
    /// <summary>
    /// Attachments are optional and have no validator rule, so null or an empty collection passes.
    /// </summary>
    public ICollection<IFormFile>? SupportiveDocuments { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ReportIncidentRequestValidator>(this);
    }
}

public class ReportIncidentRequestValidator : AbstractValidator<ReportIncidentRequest>
{
    public ReportIncidentRequestValidator()
    {
        RuleFor(req => req.IncidentType)
            .IsInEnum()
            .WithMessage("{PropertyName} is required.")
            .WithName("Incident Type");

        // NotEmpty on a DateTime rejects only default(DateTime), so an unbound date fails but any
        // real date, past or future, passes.
        RuleFor(req => req.DateOfIncident)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("Date of Incident");

        // Title must be non-blank and at least two characters: "a" passes NotEmpty but fails
        // MinimumLength(2) with "The Title length must not be less than 2 characters."
        RuleFor(req => req.Title)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .MinimumLength(2)
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("Title");

        RuleFor(req => req.Category)
            .IsInEnum()
            .WithMessage("{PropertyName} is required.")
            .WithName("Category");

        RuleFor(req => req.IncidentDetail)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("Incident Detail");

    }
}
