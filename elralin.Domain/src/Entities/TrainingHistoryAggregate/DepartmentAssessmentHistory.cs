using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of assigning an assessment to a department.
    /// </summary>
    public class DepartmentAssessmentHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original DepartmentAssessment ID this history entry is created from.
        /// </summary>
        public Guid SourceDepartmentAssessmentId { get; set; }

        /// <summary>
        /// The AssessmentHistory snapshot ID that is being assigned.
        /// </summary>
        public Guid AssessmentHistoryId { get; set; }

        /// <summary>
        /// The department ID to which the assessment is assigned.
        /// </summary>
        public Guid DepartmentId { get; set; }

        /// <summary>
        /// Timestamps of the history row, not of the original assignment.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public AssessmentHistory AssessmentHistory { get; set; } = null!;
        /// <summary>
        /// Links to the live Department, so the department name is not frozen in this snapshot.
        /// </summary>
        public Department Department { get; set; } = null!;
    }
}
