/*
 * Carries an edit of a learning path: title, description, visibility, optional category ids and an
 * optional list of sequence entries. ValidateAsync runs UpdateLearningPathRequestValidator through
 * LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.LearningPathRequests;

public class UpdateLearningPathRequest : BaseRequestWithValidation
{
    public string Title { get; set; } = null!;
    public string? Description { get; set; }
    public LearningPathVisibilityStatusEnum VisibilityStatus { get; set; }
    public ICollection<Guid>? CategoryIds { get; set; }
    public ICollection<UpdateLearningPathSequenceRequest>? SequenceRequests { get; set; }
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateLearningPathRequestValidator>(this);
    }
}

/// <summary>
/// One sequence entry; Id and TrainingId are strings rather than Guids, and Id is nullable while
/// TrainingId is not.
/// </summary>
public class UpdateLearningPathSequenceRequest
{
    public string? Id { get; set; }
    public TrainingCategoryEnum Category { get; set; }
    public string TrainingId { get; set; }
}

public class UpdateLearningPathRequestValidator : AbstractValidator<UpdateLearningPathRequest>
{
    public UpdateLearningPathRequestValidator()
    {
        // Only Title is checked: a null, empty or whitespace title fails NotEmpty, and a
        // one-character title fails MinimumLength(2).
        RuleFor(req => req.Title)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .MinimumLength(2)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("learning path title");
    }
}
