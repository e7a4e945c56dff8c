using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    /// <summary>
    /// Represents the lifecycle status of a vendor risk self-assessment.
    /// </summary>
    public enum VendorRiskAssessmentStatus
    {
        /// <summary>
        /// Lifecycle of a vendor self-assessment, starting at NotSent.
        /// </summary>
        [Display(Name = "Not Sent")]
        NotSent = 0,

        [Display(Name = "Sent")]
        Sent = 1,

        [Display(Name = "Viewed")]
        Viewed = 2,

        [Display(Name = "Completed")]
        Completed = 3,

        /// <summary>
        /// Uploaded is a separate state from Completed, kept last at value 4.
        /// </summary>
        [Display(Name = "Uploaded")]
        Uploaded = 4,
    }
}
