/*
 * Flat record for one agreement in a list, joining its id, title, status and category name with
 * the provider's id, name and contact.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

public class GetAgreementListResponse
{
    public Guid Id { get; set; }
    public Guid ProviderId { get; set; }
    /// <summary>
    /// null! only silences nullable warnings, so the string stays null until something assigns it.
    /// </summary>
    public string ProviderName { get; set; } = null!;
    public string? ProviderContactName { get; set; }
    public DateTime? AssignedAt { get; set; }
    /// <summary>
    /// Defaults to Pending when the mapper leaves Status unset.
    /// </summary>
    public AgreementStatusEnum Status { get; set; } = AgreementStatusEnum.Sent;
    public string Title { get; set; } = null!;
    public string CategoryName { get; set; } = null!;
}
