/*
 * Holds the admin input for creating a learning path: title, description, visibility, category ids
 * and an ordered-looking list of training entries. ValidateAsync passes the request to
 * LazyValidator with CreateLearningPathRequestValidator and stores the outcome in
 * ValidationResult, so callers await it before reading that result. Title is the only property
 * with a rule.
 */
using FluentValidation;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.LearningPathRequests;

public class CreateLearningPathRequest : BaseRequestWithValidation
{
    public string Title { get; set; }
    public string? Description { get; set; }
    public LearningPathVisibilityStatusEnum VisibilityStatus { get; set; }
    public ICollection<Guid> CategoryIds { get; set; }
    public ICollection<LearningPathSequenceRequest> SequenceRequests { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<CreateLearningPathRequestValidator>(this);
    }
}

public class LearningPathSequenceRequest
{
    public TrainingCategoryEnum Category { get; set; }
    public string? TrainingId { get; set; }
}

public class CreateLearningPathRequestValidator : AbstractValidator<CreateLearningPathRequest>
{
    public CreateLearningPathRequestValidator()
    {
        // Title must be non-empty and at least two characters, so "A" fails MinimumLength(2);
        // messages name it "learning path title".
        RuleFor(x => x.Title)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .MinimumLength(2)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("learning path title");
    }
}
