/*
 * Pairs a training id with its title for an assessment detail view.
 */
using System;

namespace elralin.Application.Responses.AdminResponses
{
    public class KnowledgeAssessmentDetailTrainingResponse
    {
        public Guid TrainingId { get; set; }
        public string Title { get; set; }
    }
}
