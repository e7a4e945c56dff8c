/*
 * Carries a new incident's type, date, title, category, detail text and attached files.
 * ValidateAsync runs CreateIncidentRequestValidator over this instance and stores the outcome in
 * the inherited ValidationResult. Every field except SupportiveDocuments has a rule, and each
 * rule's WithName supplies the text that replaces {PropertyName} in its messages.
 */
using FluentValidation;

using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

using Microsoft.AspNetCore.Http;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{

    public class CreateIncidentRequest : BaseRequestWithValidation
    {
        public IncidentTypeEnum IncidentType { get; set; }
        public DateTime DateOfIncident { get; set; }
        public string Title { get; set; } = null!;
        public IncidentCategoryEnum Category { get; set; }
        /// <summary>
        /// Detailed explanation of what happened, including the type of information involved 
        /// and any specific individuals affected. This is a mandatory evidentiary field.
        /// </summary>
        public string IncidentDetail { get; set; } = null!;
        /// <summary>
        /// No rule covers this collection, so an empty list passes. The null! initialiser leaves it
        /// null until it is assigned.
        /// </summary>
        public ICollection<IFormFile> SupportiveDocuments { get; set; } = null!;


        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<CreateIncidentRequestValidator>(this);
        }
    }


    public class CreateIncidentRequestValidator : AbstractValidator<CreateIncidentRequest>
    {
        public CreateIncidentRequestValidator()
        {
            // IsInEnum rejects any value with no matching member, such as an out-of-range integer
            // cast to the enum.
            RuleFor(req => req.IncidentType)
                .IsInEnum()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Type");

            // NotEmpty on a DateTime rejects default(DateTime), so an unset date of incident
            // fails.
            RuleFor(req => req.DateOfIncident)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Date of Incident");

            // Each check carries its own message. "A" passes NotEmpty but fails MinimumLength,
            // which reports "The Title length must not be less than 2 characters."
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

            // NotEmpty also rejects whitespace-only text, not just null or empty.
            RuleFor(req => req.IncidentDetail)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Detail");
        }
    }
}
