/*
 * Training type: Simple (0, the default) or Advanced (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum TrainingTypeSimpleAdvncEnum
    {
        [Display(Name = "Simple")]
        Simple,
        [Display(Name = "Advanced")]
        Advanced
    }
}
