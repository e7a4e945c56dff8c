/*
 * Returns one location's full detail for admins: address fields, status, creator and creation
 * time.
 */
namespace elralin.Application.Responses.AdminResponses;

public class LocationDetailResponse
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Country { get; set; }
    public string? State { get; set; }
    public string? City { get; set; }
    public string? ZipCode { get; set; }
    public string? AddressLine1 { get; set; }
    public string? Status { get; set; }
    public string CreatedBy { get; set; }
    /// <summary>
    /// CreatedAt is a DateTime here, while the list item response sends it as strings.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}
