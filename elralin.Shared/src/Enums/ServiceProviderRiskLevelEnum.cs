/*
 * Service provider risk, from High (0) to Low (2), so a higher value means lower risk.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum ServiceProviderRiskLevelEnum
    {
        [Display(Name = "High")]
        High,
        [Display(Name = "Medium")]
        Medium,
        [Display(Name = "Low")]
        Low,
    }
}
