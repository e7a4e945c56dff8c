/*
 * Security audit event kinds numbered 0 to 16, covering login, password, MFA, user, role and
 * session events, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum SecurityAuditEventType
{
    [Display(Name = "Login Success")]
    LoginSuccess = 0,

    [Display(Name = "Logout")]
    Logout = 1,

    [Display(Name = "Login Failed")]
    LoginFailed = 2,

    [Display(Name = "Password Reset Requested")]
    PasswordResetRequested = 3,

    [Display(Name = "Password Reset Completed")]
    PasswordResetCompleted = 4,

    [Display(Name = "MFA Enabled")]
    MfaEnabled = 5,

    [Display(Name = "MFA Disabled")]
    MfaDisabled = 6,

    [Display(Name = "MFA Failure")]
    MfaFailure = 7,

    [Display(Name = "MFA Device Change")]
    MfaDeviceChange = 8,

    [Display(Name = "User Created")]
    UserCreated = 9,

    [Display(Name = "User Deactivated")]
    UserDeactivated = 10,

    [Display(Name = "Role Changed")]
    RoleOrPermissionChanged = 11,

    [Display(Name = "Forced Password Reset")]
    ForcedPasswordReset = 12,

    [Display(Name = "Security Setting Changed")]
    SecuritySettingChanged = 13,

    [Display(Name = "Session Timeout")]
    SessionTimeoutExpired = 14,

    /// <summary>
    /// The two MFA reset events, 15 and 16, come after session timeout rather than sitting with the
    /// other MFA events at 5 to 8, so numeric ranges do not group events by area.
    /// </summary>
    [Display(Name = "MFA Reset Initiated")]
    MfaResetInitiated = 15,

    [Display(Name = "MFA Reset Passkey Used")]
    MfaResetPasskeyUsed = 16
}
