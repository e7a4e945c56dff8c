/*
 * Otp purposes numbered 0 to 3, from EmailVerification to PhoneVerification; the Display names
 * match the member names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum OtpType
{
    [Display(Name = "EmailVerification")]
    EmailVerification,

    [Display(Name = "PasswordReset")]
    PasswordReset,

    [Display(Name = "TwoFactorAuth")]
    TwoFactorAuth,

    [Display(Name = "PhoneVerification")]
    PhoneVerification
}
