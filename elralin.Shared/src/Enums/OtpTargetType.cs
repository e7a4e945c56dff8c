/*
 * Otp target kinds: Email (0) or PhoneNumber (1), with display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum OtpTargetType
{
    [Display(Name = "Email")]
    Email,

    [Display(Name = "PhoneNumber")]
    PhoneNumber
}
