/*
 * Pairs a training id with a module id, both plain Guids.
 */
namespace elralin.Application.Requests.UserRequests.UserTrainings;

public class PostTrainingStartedRequest
{
    public Guid TrainingId { get; set; }
    
    public Guid ModuleId { get; set; }
}
