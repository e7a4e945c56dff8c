/*
 * Marks a training complete, with an optional uploaded signature file.
 */
using Microsoft.AspNetCore.Http;

namespace elralin.Application.Requests.UserRequests.UserTrainings;

public class MarkedAsCompleteTrainingRequest
{
    public Guid TrainingId { get; set; }

    public IFormFile? Signature { get; set; }
}
