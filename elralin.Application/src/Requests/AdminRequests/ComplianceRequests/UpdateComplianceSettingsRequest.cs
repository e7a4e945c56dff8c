/*
 * Carries one boolean compliance setting and validates it through LazyValidator with
 * UpdateComplianceSettingsRequestValidator, whose constructor registers no rules, so every request
 * passes that validator.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.ComplianceRequests;

public class UpdateComplianceSettingsRequest : BaseRequestWithValidation
{
    /// <summary>
    /// Is false when left unset, since bool defaults to false.
    /// </summary>
    public bool AllowMultipleOfficerRoles { get; set; }
    
    public override async Task ValidateAsync()
    {
        base.ValidationResult = await LazyValidator.ValidateAsync<UpdateComplianceSettingsRequestValidator>(this);
    }
}

public class UpdateComplianceSettingsRequestValidator : AbstractValidator<UpdateComplianceSettingsRequest>
{
    public UpdateComplianceSettingsRequestValidator()
    {
        // No specific validation rules needed beyond the boolean type
    }
}
