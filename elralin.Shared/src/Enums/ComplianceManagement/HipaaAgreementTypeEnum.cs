/*
 * Each member has the same number and label as its AgreementTypeEnum counterpart, so a numeric
 * cast between the two enums keeps its meaning; editing one enum without the other breaks that.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    /// <summary>Matches AgreementTypeEnum; use this name in Compliance Management module.</summary>
    public enum HipaaAgreementTypeEnum
    {
        [Display(Name = "Business Associate Agreement (BAA)")]
        BusinessAssociateAgreement = 0,

        [Display(Name = "Vendor HIPAA Terms / DPA / Security Addendum")]
        VendorHipaaTermsDpaSecurityAddendum = 1,

        [Display(Name = "Other HIPAA-Equivalent Agreement")]
        OtherHipaaEquivalentAgreement = 2
    }
}
