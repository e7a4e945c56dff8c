/*
 * Policy subject areas as 31 enum members, numbered 0 to 30 in declaration order from
 * AcceptableUse to WorkstationSecurity. Each Display name spells the member out with spaces, and
 * no explicit values are assigned, so position alone sets each number.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum PolicyTypes
    {
        /// <summary>
        /// AcceptableUse is 0, the enum default, so an unset PolicyTypes value reads as
        /// AcceptableUse.
        /// </summary>
        [Display(Name = "Acceptable Use")]
        AcceptableUse,
        [Display(Name = "Access Rights")]
        AccessRights,
        [Display(Name = "Authentication Controls")]
        AuthenticationControls,
        [Display(Name = "Audit Controls")]
        AuditControls,
        [Display(Name = "Breach Notification")]
        BreachNotification,
        [Display(Name = "Business Associate Relationship")]
        BusinessAssociateRelationship,

        /// <summary>
        /// ConfidentialityAgreement is 6. Values follow position, so adding a member in the middle
        /// renumbers every member after it.
        /// </summary>
        [Display(Name = "Confidentiality Agreement")]
        ConfidentialityAgreement,

        [Display(Name = "Data Backup")]
        DataBackup,

        [Display(Name = "Data Integrity")]
        DataIntegrity,

        [Display(Name = "De Identification")]
        DeIdentification,

        [Display(Name = "Device Media Controls")]
        DeviceMediaControls,

        [Display(Name = "Disaster Recovery")]
        DisasterRecovery,

        [Display(Name = "Documentation")]
        Documentation,

        [Display(Name = "Encryption")]
        Encryption,

        [Display(Name = "Enforcement Sanctions")]
        EnforcementSanctions,

        [Display(Name = "Facility Access")]
        FacilityAccess,

        [Display(Name = "Incident Reporting")]
        IncidentReporting,

        [Display(Name = "Information Security Plan")]
        InformationSecurityPlan,

        [Display(Name = "Malware Policy")]
        MalwarePolicy,

        [Display(Name = "Marketing Fundraising")]
        MarketingFundraising,

        [Display(Name = "Mitigation")]
        Mitigation,

        [Display(Name = "Minimum Necessary Requirement")]
        MinimumNecessaryRequirement,

        [Display(Name = "Non Retaliation")]
        NonRetaliation,

        [Display(Name = "Personnel Designations")]
        PersonnelDesignations,

        [Display(Name = "Privacy")]
        Privacy,

        /// <summary>
        /// RestrictedPHIAccess is 25, and its Display name keeps PHI in capitals.
        /// </summary>
        [Display(Name = "Restricted PHI Access")]
        RestrictedPHIAccess,

        [Display(Name = "Risk Assessment")]
        RiskAssessment,

        /// <summary>
        /// NonComplianceSanctions (27) is a separate member from EnforcementSanctions (14) and has
        /// its own value.
        /// </summary>
        [Display(Name = "Non Compliance Sanctions")]
        NonComplianceSanctions,

        [Display(Name = "Security Incident Response")]
        SecurityIncidentResponse,

        [Display(Name = "Termination Procedures")]
        TerminationProcedures,

        /// <summary>
        /// WorkstationSecurity is the last member, with value 30. A member appended after it would
        /// take 31 without shifting the others.
        /// </summary>
        [Display(Name = "Workstation Security")]
        WorkstationSecurity
    }
}
