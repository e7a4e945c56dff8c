/*
 * Incident source: Admin (0, the default) or User (1), with display names.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum IncidentSourceTypeEnum
{
    [Display(Name = "Admin")]
    Admin,
    [Display(Name = "User")]
    User
}
