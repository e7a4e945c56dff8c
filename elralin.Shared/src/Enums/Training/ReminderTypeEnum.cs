/*
 * What a reminder concerns: a training, a knowledge assessment or a learning path, numbered 0 to
 * 2.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training;
public enum ReminderTypeEnum
{
    [Display(Name = "Training")]
    Training = 0,
    [Display(Name = "Knowledge Assessment")]
    KnowledgeAssessment = 1,
    [Display(Name = "Learning Path")]
    LearningPath = 2,
}
