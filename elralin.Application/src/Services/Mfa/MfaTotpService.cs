/*
 * Supports TOTP two-factor enrolment and login: a base32 secret is generated, wrapped in an
 * otpauth provisioning URI, rendered as a PNG QR code data URL for an authenticator app, and later
 * checked against user-entered codes.
 */
using OtpNet;
using QRCoder;
using elralin.Application.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Application.Services.Mfa;

public class MfaTotpService : IMfaTotpService, IAppService
{
    /// <summary>
    /// 20 random bytes (160 bits) encode to a 32-character base32 string.
    /// </summary>
    public string GenerateSecret() => Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));

    public string BuildProvisioningUri(string secret, string accountName, string issuer) =>
        new OtpUri(OtpType.Totp, secret, accountName, issuer).ToString();

    public string GenerateQrCodeDataUrl(string provisioningUri)
    {
        using var qrGenerator = new QRCodeGenerator();
        var qrCodeData = qrGenerator.CreateQrCode(provisioningUri, QRCodeGenerator.ECCLevel.Q);
        using var qrPng = new PngByteQRCode(qrCodeData);
        return $"data:image/png;base64,{Convert.ToBase64String(qrPng.GetGraphic(20))}";
    }

    public bool VerifyCode(string secret, string code)
    {
        try
        {
            var totp = new Totp(Base32Encoding.ToBytes(secret));
            // Accepts the current time step plus one before and one after, which tolerates small
            // clock drift.
            return totp.VerifyTotp(code.Trim(), out _, new VerificationWindow(previous: 1, future: 1));
        }
        catch (ArgumentException)
        {
            // A secret that is not base32 matches no code.
            return false;
        }
    }
}
