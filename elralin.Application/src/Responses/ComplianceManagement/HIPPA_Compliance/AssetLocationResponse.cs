/*
 * Holds an asset location's Guid and name; the name starts as an empty string, not null.
 */
namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class AssetLocationResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
