using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    /// <summary>
    /// All is 0, so Open starts at 1.
    /// </summary>
    public enum IncidentStatusEnum
    {
        [Display(Name = "All")]
        All,

        [Display(Name = "Open")]
        Open, // Incident has been reported but not yet reviewed 
        [Display(Name = "Investigating")]
        Investigating,  // Compliance Officer is investigating the incident 
        [Display(Name = "Breach")]
        Breach, // It is a HIPAA breach based on investigation results
        [Display(Name = "Not a Breach")]
        NotABreach, // It is not a HIPAA breach based on investigation results
        [Display(Name = "Closed")]
        Closed, // The incident has been investigated and resolved 

        /// <summary>
        /// These three values come after Closed, so Closed keeps the value 5.
        /// </summary>
        [Display(Name = "InProgress")]
        InProgress,
        [Display(Name = "Completed")]
        Completed,
        [Display(Name = "Scheduled")]
        Scheduled,
        [Display(Name = "Pending Compliance Review")]
        PendingComplianceReview
    }
}
