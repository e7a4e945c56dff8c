/*
 * Whether a compliance assessment is internal or concerns a vendor.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceAssessmentType
    {
        [Display(Name = "Internal")]
        Internal = 0,

        [Display(Name = "Vendor")]
        Vendor = 1
    }
}
