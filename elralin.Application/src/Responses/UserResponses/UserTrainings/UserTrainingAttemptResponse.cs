/*
 * One attempt at a training. It gives the completion time as a raw nullable value and as formatted
 * date and time strings, plus progress text and the obtained and total scores.
 */
namespace elralin.Application.Responses.UserResponses.UserTrainings;

public class UserTrainingAttemptResponse
{
    public Guid Id { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? CompletedAtDate { get; set; }
    public string? CompletedAtTime { get; set; }
    public string? ProgressStatus { get; set; }
    public int ObtainedScore { get; set; }
    public int TotalScore { get; set; }
}
