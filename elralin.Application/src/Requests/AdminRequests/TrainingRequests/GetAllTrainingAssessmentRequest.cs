/*
 * Adds a free-text search and a query type string to the paging fields of PagedRequest.
 */
using elralin.Application.Contracts;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests
{
    public class GetAllTrainingAssessmentRequest : PagedRequest
    {
        public string SearchQuery { get; set; }
        public string QueryType { get; set; }
    }
}
