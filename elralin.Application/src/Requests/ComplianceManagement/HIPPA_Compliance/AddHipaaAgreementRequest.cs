using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

/// <summary>
/// Request DTO for adding a HIPAA agreement for an asset.
/// </summary>
public class AddHipaaAgreementRequest : BaseRequestWithValidation
{
    public Guid AssetId { get; set; }
    
    public HipaaAgreementTypeEnum HipaaAgreementType { get; set; }
    
    /// <summary>
    /// The HIPAA agreement file uploaded by the user.
    /// </summary>
    public IFormFile? AgreementFile { get; set; }

    public override async Task ValidateAsync()
    {
        // A new validator instance is created on every call instead of going through
        // LazyValidator.
        var validator = new AddHipaaAgreementRequestValidator();
        ValidationResult = await validator.ValidateAsync(this);
    }
}
