/*
 * Carries only the id of the training whose uploaded content is marked completed.
 */
using System;

namespace elralin.Application.Requests
{
    public class MarkUploadedContentAsCompletedRequest
    {
        public Guid TrainingId { get; set; }
    }
}
