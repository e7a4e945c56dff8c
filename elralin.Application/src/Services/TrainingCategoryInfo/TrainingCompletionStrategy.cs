/*
 * Reports whether completing a category requires an attestation. Only Policies and Procedures
 * return true, and every other category, including the Hippa ones, returns false.
 */
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Services.TrainingCategoryInfo
{
    public class TrainingCompletionStrategy : ITrainingCompletionStrategy
    {
        public bool RequiresAttestationOnCompletion(TrainingCategoryEnum category)
        {
            return category == TrainingCategoryEnum.Policies ||
                   category == TrainingCategoryEnum.Procedures;
        }
    }
}
