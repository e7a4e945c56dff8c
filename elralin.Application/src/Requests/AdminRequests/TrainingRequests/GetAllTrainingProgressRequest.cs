/*
 * Adds an optional search text and a query type string to PagedRequest's paging fields.
 */
using FluentValidation;
using elralin.Application.Contracts;
using elralin.Shared;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class GetAllTrainingProgressRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public string QueryType { get; set; }
}
