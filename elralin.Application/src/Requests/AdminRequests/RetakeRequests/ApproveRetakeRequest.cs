/*
 * Identifies a retake to approve and carries the reason given.
 */
namespace elralin.Application.Requests.AdminRequests.RetakeRequests;

public class ApproveRetakeRequest
{
    public Guid Id { get; set; }    
    public string Reason { get; set; }    
}   
