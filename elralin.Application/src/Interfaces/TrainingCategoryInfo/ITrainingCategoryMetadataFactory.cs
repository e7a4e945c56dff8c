using elralin.Application.Models.TrainingCategoryInfo;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Interfaces.TrainingCategoryInfo;

/// <summary>
/// Factory that returns the metadata for a given training category.
/// </summary>
public interface ITrainingCategoryMetadataFactory
{
    /// <summary>
    /// Every TrainingCategoryEnum value passed in needs metadata behind it.
    /// </summary>
    TrainingCategoryMetadata GetMetadata(TrainingCategoryEnum category);
}
