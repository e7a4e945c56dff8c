/*
 * One retake request in a user's list. It holds the target item, the request and response reasons,
 * score, category, type and status, all as strings. RequestedAt comes as a full string plus date
 * and time parts, and TrainingName defaults to empty.
 */
namespace elralin.Application.Responses.UserResponses.RetakeResponses;
public class UserRetakeRequestsResponse
{
    public Guid Id { get; set; }
    public string ItemId { get; set; }
    public string RequestReason { get; set; }
    public string Score { get; set; }
    public string Category { get; set; }
    public string TrainingName { get; set; } = string.Empty;
    public string Type { get; set; }
    public string ResponseReason { get; set; }
    public string RequestedAt { get; set; }
    public string RequestedAtDate { get; set; }
    public string RequestedAtTime { get; set; }
    public string Status { get; set; }
}
