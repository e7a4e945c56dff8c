/*
 * Describes a retake request with a reason, a retake type and optional training or assessment ids.
 * ValidateAsync passes the request to LazyValidator with CreateRetakeRequestValidator and stores
 * the result.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.UserRequests.Retake;

public class CreateRetakeRequest : BaseRequestWithValidation
{
    public string RequestReason { get; set; }
    public RetakeType Type { get; set; }

    public string? TrainingId { get; set; }
    public string? AssessmentId { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<CreateRetakeRequestValidator>(this);
    }
}
