/*
 * Eleven incident actions numbered 0 to 10, each with a Display label whose wording differs from
 * the member name. Text read from the attribute therefore differs from ToString output; for
 * example, NoteAdded displays as Investigation Note Added.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement;

/// <summary>
/// Key lifecycle actions recorded in Incident History.
/// </summary>
public enum IncidentActionEnum
{
    /// <summary>
    /// Created is 0, so an unset action value reads as Incident Created.
    /// </summary>
    [Display(Name = "Incident Created")]                       Created = 0,
    [Display(Name = "Investigation Begun")]                     InvestigationBegun = 1,
    [Display(Name = "Incident Reassigned")]                     Reassigned = 2,
    [Display(Name = "File Uploaded")]                           FileUploaded = 3,
    [Display(Name = "Investigation Note Added")]                NoteAdded = 4,
    [Display(Name = "Assessment Factor Saved")]                 AssessmentFactorSaved = 5,
    [Display(Name = "Assessment Completed")]                    AssessmentCompleted = 6,
    [Display(Name = "Determination Changed")]                   DeterminationChanged = 7,
    [Display(Name = "Status Updated")]                          StatusUpdated = 8,
    [Display(Name = "Compliance Officer Review")]               ComplianceOfficerReview = 9,
    [Display(Name = "Incident Closed")]                         Closed = 10,
}
