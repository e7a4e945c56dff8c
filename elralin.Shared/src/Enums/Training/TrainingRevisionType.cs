/*
 * Revision kinds for a training; Initial is listed last but numbered 2, and Material is the
 * default value 0.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum TrainingRevisionType
    {
        [Display(Name = "Material")]
        Material = 0,
        [Display(Name = "Non-Material")]
        NonMaterial = 1,
        [Display(Name = "Initial")]
        Initial = 2

    }
}
