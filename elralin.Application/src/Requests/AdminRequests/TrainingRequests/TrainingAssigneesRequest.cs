/*
 * Wraps a single assignee Guid for a training.
 */
namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class TrainingAssigneesRequest
{
    public Guid AssigneeId { get; set; }
}
