/*
 * Carries an admin's detailed view of a learning path: its basic data, the categories it uses, and
 * an ordered list of sequence entries naming each training and any linked assessment.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.AdminResponses
{
    public class AdminLearningPathDetailViewResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CreatedAt { get; set; }
        public string CreatedAtDate { get; set; }
        public string CreatedAtTime { get; set; }
        public bool HasFinalAssessment { get; set; }
        public string FinalAssessmentName { get; set; }
        public ICollection<GetCategoryResponse> Categories { get; set; }
        public ICollection<LearningPathSequenceDetailResponse> Sequences { get; set; }
    }

    public class LearningPathSequenceDetailResponse
    {
        public int Sequence { get; set; }
        public string Category { get; set; }
        public string TrainingName { get; set; }
        public bool IsLinkedAssessment { get; set; }
        /// <summary>
        /// Nullable, so an entry with no linked assessment can leave it null; nothing here ties it
        /// to IsLinkedAssessment.
        /// </summary>
        public Guid? LinkedAssessmentId { get; set; }
    }
}
