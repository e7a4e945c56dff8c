/*
 * A user's security question, returned only as an id and the question text.
 */
namespace elralin.Application.Responses.Mfa;

public class UserSecurityQuestionResponse
{
    public Guid Id { get; set; }
    public string QuestionText { get; set; } = string.Empty;
}
