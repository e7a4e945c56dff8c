/*
 * Categories of hardware assets, with ten members numbered 0 to 9. Each Display label lists
 * example devices for its category, so the label text, not the member name, gives the full scope.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum HardwareTypeEnum
    {
        [Display(Name = "Desktop Computer / Workstation")]
        DesktopComputer = 0,

        [Display(Name = "Laptop")]
        Laptop = 1,

        [Display(Name = "Server (on-premises or co-located)")]
        Server = 2,

        [Display(Name = "Mobile device (smartphone, tablet)")]
        MobileDevice = 3,

        [Display(Name = "Network storage (NAS / SAN)")]
        NetworkStorage = 4,

        [Display(Name = "External storage / Backup device (external HDD/SSD, USB drive, SD card, tape)")]
        ExternalStorage = 5,

        [Display(Name = "Clinical device (diagnostic, imaging, procedural, monitoring, therapeutic)")]
        ClinicalDevice = 6,

        [Display(Name = "Network / Security infrastructure (firewall, router, VPN appliance)")]
        NetworkSecurityInfrastructure = 7,

        [Display(Name = "VoIP phone / communications device")]
        VoipPhone = 8,

        /// <summary>
        /// Catch-all for devices that fit no listed category; it holds the highest value, 9.
        /// </summary>
        [Display(Name = "Other")]
        Other = 9
    }
}
