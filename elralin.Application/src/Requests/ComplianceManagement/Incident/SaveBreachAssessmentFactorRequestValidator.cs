/*
 * Checks only that an autosaved factor targets a real incident id and a factor number from 1 to 4;
 * the factor answer and note fields have no rules here.
 */
using FluentValidation;
using elralin.Application.Requests.ComplianceManagement.Incident;

namespace elralin.Application.Requests.ComplianceManagement.Incident;

/// <summary>
/// Validator for <see cref="SaveBreachAssessmentFactorRequest"/>.
/// </summary>
public class SaveBreachAssessmentFactorRequestValidator : AbstractValidator<SaveBreachAssessmentFactorRequest>
{
    public SaveBreachAssessmentFactorRequestValidator()
    {
        RuleFor(x => x.IncidentId)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("Incident ID");

        // Bounds are inclusive: 1 and 4 pass, 0 and 5 fail.
        RuleFor(x => x.FactorNumber)
            .InclusiveBetween(1, 4)
            .WithMessage("{PropertyName} must be between 1 and 4.")
            .WithName("Factor Number");
    }
}
