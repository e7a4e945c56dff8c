/*
 * Checks a breach assessment submission. The result must be a declared, non-Pending value. An
 * initial determination needs a narrative. A non-initial Breach result needs a discovery date and
 * a size classification. Any supplied classification or affected count must be valid. Each
 * WithMessage labels only the check just before it.
 */
using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.Incident;

/// <summary>
/// Validator for <see cref="SubmitBreachAssessmentRequest"/>.
/// </summary>
public class SubmitBreachAssessmentRequestValidator : AbstractValidator<SubmitBreachAssessmentRequest>
{
    public SubmitBreachAssessmentRequestValidator()
    {
        RuleFor(x => x.IncidentId)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("Incident ID");

        // Both checks run, so an undeclared number such as 99 fails IsInEnum, while Pending is
        // declared and fails only NotEqual.
        RuleFor(x => x.Result)
            .IsInEnum()
            .WithMessage("{PropertyName} must be a valid breach assessment result.")
            .NotEqual(BreachAssessmentResultEnum.Pending)
            .WithMessage("Assessment result cannot be Pending when submitting.")
            .WithName("Result");

        // Determination Narrative is required when submitting an initial determination
        RuleFor(x => x.DeterminationNarrative)
            .NotEmpty()
            .When(x => x.IsInitialDetermination)
            .WithMessage("{PropertyName} is required when submitting an initial determination.")
            .WithName("Determination Narrative");

        // --- Non-initial Breach determination validations ---

        RuleFor(x => x.DiscoveryDate)
            .NotNull()
            .When(x => x.Result == BreachAssessmentResultEnum.Breach && !x.IsInitialDetermination)
            .WithMessage("{PropertyName} is required when submitting a Breach determination (non-initial).")
            .WithName("Discovery Date");

        // The first When guards only NotNull. The CurrentValidator condition limits IsInEnum to
        // present values, whatever the result. Example: a NotBreach result with a null
        // classification passes, but one holding an undeclared value fails.
        RuleFor(x => x.BreachSizeClassification)
            .NotNull()
            .When(x => x.Result == BreachAssessmentResultEnum.Breach && !x.IsInitialDetermination)
            .WithMessage("{PropertyName} is required when submitting a Breach determination (non-initial).")
            .IsInEnum()
            .When(x => x.BreachSizeClassification.HasValue, ApplyConditionTo.CurrentValidator)
            .WithMessage("{PropertyName} must be a valid breach size classification.")
            .WithName("Breach Size Classification");

        // A null count skips the check; 0 passes and -1 fails.
        RuleFor(x => x.AffectedIndividualCount)
            .GreaterThanOrEqualTo(0)
            .When(x => x.AffectedIndividualCount.HasValue)
            .WithMessage("{PropertyName} must be 0 or greater.")
            .WithName("Affected Individual Count");
    }
}
