/*
 * Thirty-three notification triggers numbered 0 to 32. Section comments group them into assigned
 * items, retake, certification, completions, analytics, compliance and incident management. The
 * numbers run in one unbroken sequence across all sections, so no numeric gaps separate the
 * groups.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    /// <summary>Represents the trigger type for a system-generated notification.</summary>
    public enum SystemNotificationTypeEnum
    {
        // ── ASSIGNED ITEM ──────────────────────────────────────────────────
        [Display(Name = "Company Training Assignment")]
        CompanyTrainingAssignment = 0,

        /// <summary>
        /// Policy, procedure, course, learning path and knowledge assessment assignments follow
        /// company training at 0, giving one trigger for each assignable kind from 0 to 5.
        /// </summary>
        [Display(Name = "Policy Assignment")]
        PolicyAssignment = 1,

        [Display(Name = "Procedure Assignment")]
        ProcedureAssignment = 2,

        [Display(Name = "Course Assignment")]
        CourseAssignment = 3,

        [Display(Name = "Learning Path Assignment")]
        LearningPathAssignment = 4,

        [Display(Name = "Knowledge Assessment Assignment")]
        KnowledgeAssessmentAssignment = 5,

        // ── RETAKE ─────────────────────────────────────────────────────────
        [Display(Name = "Retake Request")]
        RetakeRequest = 6,

        // ── CERTIFICATION ──────────────────────────────────────────────────
        [Display(Name = "Certification Expired - Reassignment Required")]
        CertificationExpiredReassignment = 7,

        /// <summary>
        /// Differs from 7 only in its label: 7 marks an expiry that needs reassignment, and 8 marks
        /// an expiry alone.
        /// </summary>
        [Display(Name = "Certification Expired")]
        CertificationExpired = 8,

        // ── COMPLETED ──────────────────────────────────────────────────────
        [Display(Name = "User Completed Training")]
        UserCompletedTraining = 9,

        /// <summary>
        /// Completion triggers 9 to 11 mirror the assignment kinds, but only training, learning
        /// path and knowledge assessment have one.
        /// </summary>
        [Display(Name = "User Completed Learning Path")]
        UserCompletedLearningPath = 10,

        [Display(Name = "User Completed Knowledge Assessment")]
        UserCompletedKnowledgeAssessment = 11,

        // ── SYSTEM ANALYTICS ───────────────────────────────────────────────
        [Display(Name = "Analytics & Reports Ready")]
        AnalyticsReportsReady = 12,

        /// <summary>
        /// Daily summary trigger at 13, separate from the per-user completion triggers 9 to 11.
        /// </summary>
        [Display(Name = "Daily Pending Completion Summary")]
        DailyPendingCompletionSummary = 13,

        // ── COMPLIANCE ─────────────────────────────────────────────────────
        [Display(Name = "Compliance Officer Assignment")]
        ComplianceOfficerAssignment = 14,

        [Display(Name = "HIPAA Compliance Roadmap Step Updated")]
        ComplianceRoadmapStepUpdated = 15,

        [Display(Name = "Policy Version Update - Reattestation Required")]
        PolicyVersionUpdateReattestation = 16,

        [Display(Name = "HIPAA Agreement Added for Service Provider")]
        HipaaAgreementAddedForServiceProvider = 17,

        [Display(Name = "Risk Assessment Assigned")]
        RiskAssessmentAssigned = 18,

        [Display(Name = "Risk Assessment Status Update")]
        RiskAssessmentStatusUpdate = 19,

        [Display(Name = "Assessment Started by User")]
        AssessmentStartedByUser = 20,

        [Display(Name = "Assessment Completed by User")]
        AssessmentCompletedByUser = 21,

        [Display(Name = "Remediation Status Update")]
        RemediationStatusUpdate = 22,

        [Display(Name = "Remediation Created")]
        RemediationCreated = 23,

        [Display(Name = "Remediation Assigned")]
        RemediationAssigned = 24,

        [Display(Name = "Compliance Policy/Procedure Assigned")]
        CompliancePolicyProcedureAssigned = 25,

        /// <summary>
        /// The label covers both incident assignment and status change, while the member name says
        /// action required, so ToString and the Display label differ.
        /// </summary>
        [Display(Name = "Compliance Incident - Assignment or Status Change")]
        ComplianceIncidentActionRequired = 26,

        [Display(Name = "Badge of Compliance Status Change")]
        BadgeOfComplianceStatusChange = 27,

        /// <summary>
        /// Compliance counterpart to DailyPendingCompletionSummary at 13.
        /// </summary>
        [Display(Name = "Daily Compliance Action Summary")]
        DailyComplianceActionSummary = 28,

        // ── INCIDENT MANAGEMENT (Officer / assignee) ─────────────────────
        [Display(Name = "New Incident")]
        NewIncident = 29,

        /// <summary>
        /// The incident triggers 29 to 32 share names with NotificationTypeEnum members, whose
        /// values are 0 to 3, so converting between the two enums needs a mapping by name, not a
        /// numeric cast.
        /// </summary>
        [Display(Name = "Incident Awaiting")]
        IncidentAwaiting = 30,

        [Display(Name = "Approaching Deadline")]
        ApproachingDeadline = 31,

        [Display(Name = "Overdue Deadline")]
        OverdueDeadline = 32,
    }
}
