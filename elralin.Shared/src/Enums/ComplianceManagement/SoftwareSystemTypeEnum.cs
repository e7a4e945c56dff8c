/*
 * Nine software system categories numbered 0 to 8. Most Display labels group several kinds of tool
 * under one member; for example, EmailCommunication also covers file sharing, storage and
 * productivity.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum SoftwareSystemTypeEnum
{
    [Display(Name = "EHR / Practice Management System")]
    EhrPracticeManagement = 0,

    [Display(Name = "Revenue Cycle Management")]
    RevenueCycleManagement = 1,

    [Display(Name = "Email / Communication / File Sharing / Storage / Productivity")]
    EmailCommunication = 2,

    [Display(Name = "VOIP Communication / Voice / Messaging / eFax")]
    VoipCommunication = 3,

    [Display(Name = "CRM / Lead Management / Marketing / Project Management / Support")]
    CrmLeadManagement = 4,

    [Display(Name = "eSignature / Document Execution")]
    ESignature = 5,

    [Display(Name = "Accounting / Finance")]
    AccountingFinance = 6,

    [Display(Name = "AI Agent / Voice / Messaging / Chat")]
    AiAgent = 7,

    /// <summary>
    /// Catch-all at 8, the highest value, for systems outside the listed groups.
    /// </summary>
    [Display(Name = "Other")]
    Other = 8
}
