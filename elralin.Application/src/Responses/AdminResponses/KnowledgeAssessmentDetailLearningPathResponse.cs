/*
 * Pairs a learning path id with its title for an assessment detail view.
 */
using System;

namespace elralin.Application.Responses.AdminResponses
{
    public class KnowledgeAssessmentDetailLearningPathResponse
    {
        public Guid LearningPathId { get; set; }
        public string Title { get; set; }
    }
}
