/*
 * Whether a retake concerns a training (0) or an assessment (1).
 */
namespace elralin.Shared.Enums.Training;
public enum RetakeType
{
    Training = 0,
    Assessment = 1,
}
