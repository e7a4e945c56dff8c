/*
 * Category record that can be linked to trainings, learning paths and knowledge assessments
 * through three join collections. It also points to two users: the one who created it and the one
 * it belongs to through UserId.
 */
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace elralin.Domain.Entities.CategoryAggregate
{
    public class Category : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? Name { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// The attribute names the CreatedBy navigation. This class has two User navigations, so
        /// each id is tied explicitly to its own one.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }

        [ForeignKey("User")]
        public Guid UserId { get; set; }


        public User CreatedBy { get; set; }
        public User User { get; set; }

        public ICollection<TrainingCategory> TrainingCategories { get; set; }
        public ICollection<LearningPathCategory> LearningPathCategories { get; set; }
        public ICollection<KnowledgeAssessmentCategory> KnowledgeAssessmentCategories { get; set; }
    }
}
