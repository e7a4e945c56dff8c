/*
 * Holds a TOTP setup secret, its provisioning URI and a QR code data URL.
 */
namespace elralin.Application.Responses.Mfa;

public class MfaTotpSetupResponse
{
    public string Secret { get; set; } = string.Empty;

    public string ProvisioningUri { get; set; } = string.Empty;

    public string QrCodeDataUrl { get; set; } = string.Empty;
}
