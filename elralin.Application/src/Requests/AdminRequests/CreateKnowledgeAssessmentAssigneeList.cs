/*
 * Wraps a single assignee Guid as one entry of an assignee list.
 */
namespace elralin.Application.Requests.AdminRequests
{
    public class CreateKnowledgeAssessmentAssigneeList
    {
        public Guid AssigneeId { get; set; }
    }
}
