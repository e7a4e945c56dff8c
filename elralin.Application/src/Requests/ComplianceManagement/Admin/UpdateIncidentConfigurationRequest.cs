/*
 * Carries incident settings for an admin update: two nullable flags and the required-field
 * configuration as raw JSON text. ValidateAsync runs UpdateIncidentConfigurationRequestValidator
 * through LazyValidator and stores the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.ComplianceManagement.Admin;

public class UpdateIncidentConfigurationRequest : BaseRequestWithValidation
{
    /// <summary>
    /// Nullable bools let a request carry no value for a flag, which is distinct from sending
    /// false.
    /// </summary>
    public bool? UsersCanViewSubmittedIncidents { get; set; }
    public string RequiredFieldsJson { get; set; }
    public bool? RequireComplianceOfficerReview { get; set; }


    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateIncidentConfigurationRequestValidator>(this);
    }
}

public class UpdateIncidentConfigurationRequestValidator : AbstractValidator<UpdateIncidentConfigurationRequest>
{
    public UpdateIncidentConfigurationRequestValidator()
    {

    }
}
