/*
 * Carries files to attach to an incident's investigation. Awaiting ValidateAsync runs the
 * validator below through LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class UploadInvestigationFilesRequest : BaseRequestWithValidation
    {
        public Guid IncidentId { get; set; }
        public ICollection<IFormFile> Files { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UploadInvestigationFilesRequestValidator>(this);
        }
    }

    public class UploadInvestigationFilesRequestValidator : AbstractValidator<UploadInvestigationFilesRequest>
    {
        public UploadInvestigationFilesRequestValidator()
        {
            RuleFor(req => req.IncidentId)
                .NotEmpty()
                 .NotEqual(Guid.Empty)
                .WithMessage("{PropertyName} is required.")
                .WithName("Incident Id");


            // NotEmpty on the collection fails when it is null or holds zero files. One file is
            // enough, and the files' contents, sizes and types are not checked here.
            RuleFor(req => req.Files)
                   .NotEmpty()
                   .WithMessage("At least one file is required.")
                   .WithName("Files");
        }
    }
}
