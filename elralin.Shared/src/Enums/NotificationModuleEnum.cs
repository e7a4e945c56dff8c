/*
 * Eight modules numbered 0 to 7 with Display labels as readable names, and System at 7 holds the
 * highest value. Labels sometimes differ from member names; for example, PoliciesProcedures
 * displays as Policies & Procedures.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    /// <summary>Application modules eligible for system notification toggles.</summary>
    public enum NotificationModuleEnum
    {
        [Display(Name = "Training Management")]
        TrainingManagement = 0,

        [Display(Name = "Compliance Management")]
        ComplianceManagement = 1,

        [Display(Name = "HIPAA Compliance")]
        HipaaCompliance = 2,

        [Display(Name = "Incident Management")]
        IncidentManagement = 3,

        [Display(Name = "Risk Assessments")]
        RiskAssessments = 4,

        [Display(Name = "Policies & Procedures")]
        PoliciesProcedures = 5,

        [Display(Name = "Retake Requests")]
        RetakeRequests = 6,

        [Display(Name = "System")]
        System = 7
    }
}
