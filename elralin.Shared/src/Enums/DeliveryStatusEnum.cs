/*
 * Delivery outcome states; Pending is 0, so a new unset status starts as Pending.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum DeliveryStatusEnum
    {
        [Display(Name = "Pending")]
        Pending = 0,

        [Display(Name = "Delivered")]
        Delivered = 1,

        [Display(Name = "Failed")]
        Failed = 2
    }
}
