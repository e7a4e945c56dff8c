/*
 * Carries a feature-request submission with its descriptive text, optional priority and frequency,
 * contact email and attachments. ValidateAsync runs FeatureRequestRequestValidator through
 * LazyValidator and replaces ValidationResult with the new outcome.
 */
using FluentValidation;
using elralin.Shared.Messages;
using elralin.Shared;
using elralin.Shared.Constants;

namespace elralin.Application.Requests.Support;

public partial class FeatureRequestRequest : BaseRequestWithValidation
{
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? ProblemStatement { get; set; }
    public string? UseCase { get; set; }
    public string? Priority { get; set; }
    public string? Frequency { get; set; }
    public string? ContactEmail { get; set; }
    public List<SupportAttachmentRequest> Attachments { get; set; } = new();
    public string? UserAgent { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<FeatureRequestRequestValidator>(this);
    }
}
