/*
 * Incident type: Privacy (0), Security (1) or NotSure (2), shown as Not Sure.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum IncidentTypeEnum
{
    [Display(Name = "Privacy")]
    Privacy,
    [Display(Name = "Security")]
    Security,
    [Display(Name = "Not Sure")]
    NotSure
}
