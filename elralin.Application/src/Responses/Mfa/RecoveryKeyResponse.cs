/*
 * Returns a single recovery key string, empty by default.
 */
namespace elralin.Application.Responses.Mfa;

public class RecoveryKeyResponse
{
    public string RecoveryKey { get; set; } = string.Empty;
}
