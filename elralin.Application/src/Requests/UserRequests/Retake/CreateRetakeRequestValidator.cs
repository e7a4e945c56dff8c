/*
 * Validates a retake request: a reason is always required, the type must be Training or
 * Assessment, and only the id matching that type is required. The other id is never checked, so a
 * Training request may carry an AssessmentId or omit it.
 */
using FluentValidation;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.UserRequests.Retake;

public class CreateRetakeRequestValidator : AbstractValidator<CreateRetakeRequest>
{
    public CreateRetakeRequestValidator()
    {
        // {PropertyName} is filled from WithName, giving "request reason is required."
        RuleFor(x => x.RequestReason)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .WithName("request reason");

        RuleFor(x => x.Type)
            .Must(x => x == RetakeType.Training || x == RetakeType.Assessment)
            .WithMessage("Please select a valid request type (Training or Assessment).");

        RuleFor(x => x.TrainingId)
            .NotEmpty().WithMessage("{PropertyName} is required when the request type is Training.")
            .When(x => x.Type == RetakeType.Training)
            .WithName("Training Id");

        RuleFor(x => x.AssessmentId)
            .NotEmpty().WithMessage("{PropertyName} is required when the request type is Assessment.")
            .When(x => x.Type == RetakeType.Assessment)
            .WithName("Assessment Id");
    }
}
