/*
 * Service provider document kinds: a vendor assessment at 0, and anything else as Other.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum ServiceProviderDocumentTypeEnum
    {
        [Display(Name = "Vendor Assessment")]
        VendorAssessment = 0,

        [Display(Name = "Other")]
        Other = 1
    }
}
