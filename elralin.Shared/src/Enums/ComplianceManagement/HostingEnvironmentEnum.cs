using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    /// <summary>
    /// Where a system is hosted.
    /// </summary>
    public enum HostingEnvironmentEnum
    {
        [Display(Name = "Cloud Hosted")]
        CloudHosted = 0,

        [Display(Name = "On-Premises")]
        OnPremises = 1
    }
}
