/*
 * Plain data naming the OTP target and OTP type, with no validation of its own.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Requests.Common;

public class SendOtpRequest
{
    public OtpTargetType TargetType { get; set; }
    public OtpType OtpType { get; set; }
}
