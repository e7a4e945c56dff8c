/*
 * Identifies a retake to deny and carries the reason given.
 */
namespace elralin.Application.Requests.AdminRequests.RetakeRequests;

public class DenyRetakeRequest
{
    public Guid Id { get; set; }
    public string Reason { get; set; }
}
