/*
 * Whether a system is vendor-supplied (0) or proprietary (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum SystemOwnershipTypeEnum
{
    [Display(Name = "Vendor")]
    Vendor = 0,

    [Display(Name = "Proprietary")]
    Proprietary = 1
}
