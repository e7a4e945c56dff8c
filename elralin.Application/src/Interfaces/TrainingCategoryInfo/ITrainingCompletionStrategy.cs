using elralin.Shared.Enums.Training;

namespace elralin.Application.Interfaces.TrainingCategoryInfo;

/// <summary>
/// Strategy interface that defines completion flow behaviour per training category.
/// Each implementation encapsulates the business rules for a specific training type.
/// </summary>
public interface ITrainingCompletionStrategy
{
    /// <summary>
    /// Returns true if this training category requires an attestation step
    /// before the training can be marked as complete.
    /// </summary>
    bool RequiresAttestationOnCompletion(TrainingCategoryEnum category);
}
