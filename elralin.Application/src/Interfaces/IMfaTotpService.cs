using elralin.Shared.Abstractions;

namespace elralin.Application.Interfaces;

/// <summary>
/// Service for TOTP (authenticator app) operations: secret generation, QR code creation, and code verification.
/// </summary>
public interface IMfaTotpService : IAppService
{
    /// <summary>
    /// Generate a new random base32-encoded TOTP secret.
    /// </summary>
    string GenerateSecret();

    /// <summary>
    /// Build an otpauth:// URI for QR code provisioning.
    /// </summary>
    string BuildProvisioningUri(string secret, string accountName, string issuer);

    /// <summary>
    /// Generate a base64-encoded PNG QR code image from a provisioning URI.
    /// </summary>
    string GenerateQrCodeDataUrl(string provisioningUri);

    /// <summary>
    /// Verify a 6-digit TOTP code against a secret with ±1 step window tolerance.
    /// </summary>
    bool VerifyCode(string secret, string code);
}
