/*
 * Represents one row of the admin location list, with address, status, deletion flag, creator, and
 * created and updated timestamps given as strings.
 */
namespace elralin.Application.Responses.AdminResponses;

public class LocationListItemResponse
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Status { get; set; }

    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
    public string? ZipCode { get; set; }
    public bool IsDeleted { get; set; }
    public string? AddressLine1 { get; set; }
    public string CreatedBy { get; set; }


    /// <summary>
    /// Each timestamp comes in three string forms: in full, as a date and as a time. All of them
    /// are nullable and are filled by the caller.
    /// </summary>
    public string? CreatedAt { get; set; }
    public string? CreatedAtDate { get; set; }
    public string? CreatedAtTime { get; set; }

    public string? UpdatedAt { get; set; }
    public string? UpdatedAtDate { get; set; }
    public string? UpdatedAtTime { get; set; }
}
