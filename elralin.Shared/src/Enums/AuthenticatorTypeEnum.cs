/*
 * Authenticator app choices numbered 0 to 2, each carrying a display name.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum AuthenticatorTypeEnum
    {
        [Display(Name = "Google")]
        Google,
        [Display(Name = "Microsoft")]
        Microsoft,
        [Display(Name = "Authy")]
        Authy,
    }
}
