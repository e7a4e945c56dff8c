/*
 * Extends PagedRequest with a search text, a field to search on and category filters for listing
 * trainings.
 */
using FluentValidation;
using elralin.Application.Contracts;
using elralin.Shared;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class GetAllTrainingRequest : PagedRequest
{
    public string? SearchQuery { get; set; }
    public GetAllTrainingRequestQueryType QueryType { get; set; }
    public bool IsCategoryFilterEnabled { get; set; }
    public ICollection<Guid>? CategoryIds { get; set; }
    public bool UnCategorized { get; set; }
}

public enum GetAllTrainingRequestQueryType
{
    /// <summary>
    /// All is the first member, with value 0, so it is QueryType's value when the request omits it.
    /// </summary>
    All,
    Title,
    InitiatedType,
    CreatedByName,
    CreatedAt,
    TotalModulesCount,
    Status,
    LinkedAssessment,
    AssignedTo
}
