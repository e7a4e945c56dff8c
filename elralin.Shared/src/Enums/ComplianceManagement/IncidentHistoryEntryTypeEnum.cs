/*
 * Seven history entry kinds that trace an incident from report through final determination,
 * numbered 0 to 6 with labels. They overlap IncidentActionEnum in meaning but use different
 * numbers; for example, a reassignment is 1 here and 2 there.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum IncidentHistoryEntryTypeEnum
{
    [Display(Name = "Incident Reported")] IncidentReported = 0,
    [Display(Name = "Investigation Reassigned")] InvestigationReassigned = 1,
    [Display(Name = "Investigation Started")] InvestigationStarted = 2,
    [Display(Name = "Initial Determination Completed")] InitialDeterminationCompleted = 3,
    [Display(Name = "Determination Confirmed")] DeterminationConfirmed = 4,
    [Display(Name = "Determination Revised")] DeterminationRevised = 5,
    [Display(Name = "Final Determination Completed")] FinalDeterminationCompleted = 6,
}
