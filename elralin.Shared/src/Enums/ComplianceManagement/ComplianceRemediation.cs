/*
 * Three enums for remediation items, giving a category, a risk weight and a status, each with
 * display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    /// <summary>
    /// Remediation category, numbered 0 to 6; GeneralSecurity and VendorSecurity display with
    /// spaces.
    /// </summary>
    public enum ComplianceRemediationCategory
    {
        [Display(Name = "Administrative")]
        Administrative,
        [Display(Name = "Technical")]
        Technical,
        [Display(Name = "Physical")]
        Physical,
        [Display(Name = "Organizational")]
        Organizational,
        [Display(Name = "Contingency")]
        Contingency,
        [Display(Name = "General Security")]
        GeneralSecurity,
        [Display(Name = "Vendor Security")]
        VendorSecurity
    }

    /// <summary>
    /// Ordered from High (0) to Low (2), so the number grows as the weight falls, and an ascending
    /// sort puts High first.
    /// </summary>
    public enum ComplianceRemediationRiskWeight
    {
        [Display(Name = "High")]
        High,
        [Display(Name = "Medium")]
        Medium,
        [Display(Name = "Low")]
        Low
    }
    
    /// <summary>
    /// Status values follow declaration order, so KickedBack is 4 and RemediationSubmitted is 5.
    /// </summary>
    public enum ComplianceRemediationStatus
    {
        [Display(Name = "Open")]
        Open,
        [Display(Name = "In Progress")]
        InProgress,
        [Display(Name="Pending Review")]
        PendingReview,
        [Display(Name="Completed")]
        Completed,
        [Display(Name="Kicked Back")]
        KickedBack,
        [Display(Name="Remediation Submitted")]
        RemediationSubmitted,
    }
}
