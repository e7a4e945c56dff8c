/*
 * Carries a learning path id and the user, team, department and location ids to assign it to. Its
 * validator checks only the learning path id. ValidateAsync passes the request to LazyValidator
 * with that validator type and stores the outcome in ValidationResult, so the call must be awaited
 * before ValidationResult is read.
 */
using elralin.Shared;
using elralin.Shared.Messages;
using FluentValidation;

namespace elralin.Application.Requests.AdminRequests
{
    public class AssignLearningPathRequest : BaseRequestWithValidation
    {
        public Guid LearningPathId { get; set; }
        /// <summary>
        /// Declared non-nullable but starts null through default!, so it stays null unless it is
        /// set.
        /// </summary>
        public ICollection<Guid> UserIds { get; set; } = default!;
        public ICollection<Guid>? TeamIds { get; set; }
        public ICollection<Guid>? DepartmentIds { get; set; }
        public ICollection<Guid>? LocationIds { get; set; }
        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<AssignLearningPathRequestValidator>(this);
        }
    }


    public class LearningPathAssigneeRequest {

       
        public string? AssigneeId { get; set; }
      
    }

    public  class  AssignLearningPathRequestValidator : AbstractValidator<AssignLearningPathRequest>
    {
        public AssignLearningPathRequestValidator()
        {
            // An unset Guid.Empty fails here with "The learning path id is required."
            RuleFor(x => x.LearningPathId)
                .NotEmpty()
                    .WithMessage("The {PropertyName} is required.")
                        .WithName("learning path id");

        }

    }


}
