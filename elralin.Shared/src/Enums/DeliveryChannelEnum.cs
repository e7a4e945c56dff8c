/*
 * Delivery channel: email at 0 or in-app at 1, with Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum DeliveryChannelEnum
    {
        [Display(Name = "Email")]
        Email = 0,

        [Display(Name = "In-App")]
        InApp = 1
    }
}
