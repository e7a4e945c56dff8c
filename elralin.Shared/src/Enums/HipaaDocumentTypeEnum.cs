/*
 * Types of HIPAA supporting document, numbered 0 to 4. Short member names such as SignedDPA carry
 * longer Display names like Signed DPA / Security Addendum.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum HipaaDocumentTypeEnum
    {
        [Display(Name = "Signed BAA")]
        SignedBAA,
        [Display(Name = "Signed DPA / Security Addendum")]
        SignedDPA,
        [Display(Name = "Vendor Online HIPAA Terms")]
        VendorOnlineHipaaTerms,
        [Display(Name = "Vendor Security / Compliance Page")]
        VendorSecurityCompliancePage,
        [Display(Name = "Internal Memo - No PHI / Note a BA")]
        InternalMemoNoPHI
    }
}
