/*
 * Token purposes 0 to 3, plus alias members: Login equals Auth, Account equals AccountVerification
 * and PasswordReset equals ResetPassword.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum TokenTypeEnum
{
    [Display(Name = "Auth")]
    Auth,

    [Display(Name = "ResetPassword")]
    ResetPassword,

    [Display(Name = "AccountVerification")]
    AccountVerification,

    [Display(Name = "Invitation")]
    Invitation,

    Login = Auth,
    Account = AccountVerification,
    PasswordReset = ResetPassword,
}
