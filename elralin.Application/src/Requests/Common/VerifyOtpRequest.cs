/*
 * Plain data pairing an OTP target and type with the entered code, with no validation of its own.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Requests.Common;

public class VerifyOtpRequest
{
    public OtpTargetType TargetType { get; set; }
    public OtpType OtpType { get; set; }
    public string OtpCode { get; set; }
}
