/*
 * Five safeguard and requirement groupings for compliance assessments, numbered 0 to 4 with
 * Display labels; the explicit numbers keep each member's value fixed if members are reordered.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceAssessmentCategory
    {
        [Display(Name = "Administrative Safeguards")]
        AdministrativeSafeguards = 0,

        [Display(Name = "Physical Safeguards")]
        PhysicalSafeguards = 1,

        [Display(Name = "Technical Safeguards")]
        TechnicalSafeguards = 2,

        [Display(Name = "Organizational Requirements")]
        OrganizationalRequirements = 3,

        [Display(Name = "Contingency Planning")]
        ContingencyPlanning = 4
    }
}
