/*
 * Shapes an incident category with its assignee type, which reuses the training module's
 * TrainingAssigneeTypeEnum, plus creation and update audit fields.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentCategoryResponse
    {
        public Guid Id { get; set; }
        public string? Category { get; set; }
        public TrainingAssigneeTypeEnum AssigneeType { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedByName { get; set; }
    }
}
