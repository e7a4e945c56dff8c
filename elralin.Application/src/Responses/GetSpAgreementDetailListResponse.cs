/*
 * One row of a service provider's agreement list; AssignedAt and Status are nullable, so a row may
 * carry neither.
 */
namespace elralin.Application.Responses;

public class GetSpAgreementDetailListResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public Guid ServiceProviderId { get; set; }
    public string CategoryName { get; set; } = null!;
    public DateTime? AssignedAt { get; set; }
    public string? Status { get; set; }
}
