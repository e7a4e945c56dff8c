/*
 * Whether a HIPAA agreement is required but missing, on file, or not required; RequiredMissing is
 * the default at 0.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum HipaaAgreementStatusEnum
    {
        [Display(Name = "Required – Missing")]
        RequiredMissing = 0,

        [Display(Name = "On File")]
        OnFile = 1,

        [Display(Name = "Not Required")]
        NotRequired = 2
    }
}
