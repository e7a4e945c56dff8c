/*
 * Holds only the service provider identifier used when assigning a question.
 */
using System;

namespace elralin.Application.Requests
{
    public class AssignQuestionRequest
    {
        public Guid ServiceProviderId { get; set; }
    }
}
