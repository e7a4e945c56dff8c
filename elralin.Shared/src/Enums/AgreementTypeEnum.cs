/*
 * Three agreement kinds with Display labels; HipaaAgreementTypeEnum has the same numbers and
 * labels for each member.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum AgreementTypeEnum
    {
        [Display(Name = "Business Associate Agreement (BAA)")]
        BusinessAssociateAgreement = 0,

        [Display(Name = "Vendor HIPAA Terms / DPA / Security Addendum")]
        VendorHipaaTermsDpaSecurityAddendum = 1,

        [Display(Name = "Other HIPAA-Equivalent Agreement")]
        OtherHipaaEquivalentAgreement = 2
    }
}
