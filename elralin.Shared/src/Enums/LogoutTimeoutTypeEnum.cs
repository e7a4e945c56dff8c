/*
 * Logout timeout mode: Default at 0 or Custom at 1.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum LogoutTimeoutTypeEnum
{
    [Display(Name = "Default")]
    Default = 0,

    [Display(Name = "Custom")]
    Custom = 1
}
