/*
 * Module kinds; None is 2, so the enum default 0 means TrainingModule, not None.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum TrainingModuleType
    {
        [Display(Name = "Training Module")]
        TrainingModule,
        [Display(Name = "Compliance Module")]
        ComplianceModule,
        [Display(Name = "None")]
        None
    }
}
