/*
 * Requires AssessmentId to be set: an unset Guid.Empty fails with the message "Assessment Id is
 * required."
 */
using FluentValidation;

namespace elralin.Application.Requests.AdminRequests;

public class AssignAssessmentRequestValidator : AbstractValidator<AssignAssessmentRequest>
{
    public AssignAssessmentRequestValidator ()
    {
        RuleFor(req => req.AssessmentId)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .WithName("Assessment Id");
    }
}
