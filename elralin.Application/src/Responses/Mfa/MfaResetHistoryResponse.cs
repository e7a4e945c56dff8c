/*
 * Lists past MFA resets, each with who did it, their email, the reason and the time. Entries
 * starts as an empty list.
 */
namespace elralin.Application.Responses.Mfa;

public class MfaResetHistoryResponse
{
    public List<MfaResetHistoryItemResponse> Entries { get; set; } = new();
}

public class MfaResetHistoryItemResponse
{
    public Guid Id { get; set; }
    public string ResetByName { get; set; } = string.Empty;
    public string ResetByEmail { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
