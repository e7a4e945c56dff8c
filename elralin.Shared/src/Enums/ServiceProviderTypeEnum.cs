/*
 * Service provider kinds Partner (0), Client (1) and Vendor (2), with display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum ServiceProviderTypeEnum
    {
        [Display(Name = "Partner")]
        Partner,
        [Display(Name = "Client")]
        Client,
        [Display(Name = "Vendor")]
        Vendor,
    }
}
