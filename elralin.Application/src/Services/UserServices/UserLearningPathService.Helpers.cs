using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Services.UserServices
{
    #region Learning Path Services
    public partial class UserLearningPathService : IUserLearningPathService, IAppService
    {
        #region Helper Methods
        
        /// <summary>
        /// Formats the training progress status for display
        /// </summary>
        private string FormatStatus(TrainingProgressStatus status)
        {
            // Any status value not listed here displays as NOT STARTED.
            return status switch
            {
                TrainingProgressStatus.Completed => "COMPLETED",
                TrainingProgressStatus.InProgress => "IN PROGRESS",
                TrainingProgressStatus.NotStarted => "NOT STARTED",
                _ => "NOT STARTED"
            };
        }

        /// <summary>
        /// Determines the action button text based on training status
        /// </summary>
        private string DetermineAction(TrainingProgressStatus status, AssignedTraining? assignedTraining)
        {
            // Completed is checked first, so a started training that is complete always shows
            // View.
            if (status == TrainingProgressStatus.Completed)
                return "View";
            // A recorded StartedAt shows Resume even when the status still says NotStarted.
            if (status == TrainingProgressStatus.InProgress || assignedTraining?.StartedAt != null)
                return "Resume";
            return "Start";
        }

        /// <summary>
        /// Determines the action button text based on assessment status
        /// </summary>
        private string DetermineAssessmentAction(TrainingProgressStatus status, AssignedAssessment? assignedAssessment)
        {
            if (status == TrainingProgressStatus.Completed)
                return "View";
            if (status == TrainingProgressStatus.InProgress || assignedAssessment?.StartedAt != null)
                return "Resume";
            return "Start";
        }

        /// <summary>
        /// Calculates the overall status based on all training items
        /// </summary>
        private string CalculateOverallStatus(List<UserLearningPathTrainingDetailResponse> items)
        {
            // An empty set reports NOT STARTED rather than COMPLETED, since All would be true on
            // no items.
            if (!items.Any())
                return "NOT STARTED";
            
            // These labels must match the strings FormatStatus returns, or no item will ever
            // match.
            if (items.All(item => item.Status == "COMPLETED"))
                return "COMPLETED";
            
            // A set with some completed items (but not all) also counts as in progress.
            if (items.Any(item => item.Status == "IN PROGRESS" || item.Status == "COMPLETED"))
                return "IN PROGRESS";
            
            return "NOT STARTED";
        }
        #endregion
    }
    #endregion
}
