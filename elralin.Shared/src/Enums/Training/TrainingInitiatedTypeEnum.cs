/*
 * Created = 0 and Uploaded = 1, the reverse of the numbering in AssessmentCreationTypeEnum.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum TrainingInitiatedTypeEnum
    {
        [Display(Name = "Created")]
        Created = 0,
        [Display(Name = "Uploaded")]
        Uploaded = 1,
    }
}
