/*
 * Timeout mode with the same two members and numbers as LogoutTimeoutTypeEnum.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum TimeoutTypeEnum
    {
        [Display(Name = "Default")]
        Default = 0,

        [Display(Name = "Custom")]
        Custom = 1
    }
}
