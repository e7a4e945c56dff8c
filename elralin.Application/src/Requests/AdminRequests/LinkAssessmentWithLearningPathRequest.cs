/*
 * Carries a learning path id and an assessment id to link, and requires both. ValidateAsync passes
 * the request to LazyValidator with LinkAssessmentWithLearningPathRequestValidator and stores the
 * outcome in ValidationResult.
 */
using elralin.Shared;
using elralin.Shared.Messages;
using FluentValidation;

namespace elralin.Application.Requests.AdminRequests;

public class LinkAssessmentWithLearningPathRequest : BaseRequestWithValidation
{
    public Guid LearningPathId { get; set; }
    public Guid AssessmentId { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<LinkAssessmentWithLearningPathRequestValidator>(this);
    }
}

public class LinkAssessmentWithLearningPathRequestValidator : AbstractValidator<LinkAssessmentWithLearningPathRequest>
{
    public LinkAssessmentWithLearningPathRequestValidator()
    {
        // No WithName is set, so FluentValidation's split display name gives the message "The
        // Learning Path Id is required."
        RuleFor(x => x.LearningPathId)
            .NotEmpty()
                .WithMessage("The {PropertyName} is required.");

        RuleFor(x => x.AssessmentId)
            .NotEmpty()
                .WithMessage("The {PropertyName} is required.");

    }
}
