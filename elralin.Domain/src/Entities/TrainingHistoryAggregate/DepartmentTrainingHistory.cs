using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of assigning a training to a department.
    /// </summary>
    public class DepartmentTrainingHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original DepartmentTraining ID this history entry is created from.
        /// </summary>
        public Guid SourceDepartmentTrainingId { get; set; }

        /// <summary>
        /// The TrainingHistory snapshot ID that is being assigned.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// The department ID to which the training is assigned.
        /// </summary>
        public Guid DepartmentId { get; set; }

        /// <summary>
        /// Timestamps of the history row, not of the original assignment.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;
        /// <summary>
        /// Links to the live Department, so department details are not part of the snapshot.
        /// </summary>
        public Department Department { get; set; } = null!;
    }
}
