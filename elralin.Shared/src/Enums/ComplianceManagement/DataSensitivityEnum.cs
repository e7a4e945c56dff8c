/*
 * Two ePHI sensitivity levels: standard at 0, which is the enum default, and highly sensitive at
 * 1.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum DataSensitivityEnum
    {
        [Display(Name = "Standard ePHI")]
        StandardEPHI = 0,

        [Display(Name = "Highly Sensitive ePHI")]
        HighlySensitiveEPHI = 1
    }
}
