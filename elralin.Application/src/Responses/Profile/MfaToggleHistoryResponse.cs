/*
 * Lists past changes to a user's 2FA setting. Each entry gives who made the change, the
 * Is2FaEnabled flag recorded with it, the reason and the time. Entries starts empty.
 */
namespace elralin.Application.Responses.Profile;

public class MfaToggleHistoryResponse
{
    public List<MfaToggleHistoryItemResponse> Entries { get; set; } = new();
}

public class MfaToggleHistoryItemResponse
{
    public Guid Id { get; set; }
    public string ToggledByName { get; set; } = string.Empty;
    public string ToggledByEmail { get; set; } = string.Empty;
    public bool Is2FaEnabled { get; set; }
    public string Reason { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
