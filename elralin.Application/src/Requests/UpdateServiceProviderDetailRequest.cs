/*
 * Carries the fields for updating a service provider and checks them with FluentValidation,
 * storing the outcome in the inherited ValidationResult. ValidateAsync builds a new validator on
 * each call and runs its rules against the current property values, so it should run after the
 * properties are set.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests;

public class UpdateServiceProviderDetailRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public ServiceProviderTypeEnum Type { get; set; }
    public DataSensitivityEnum DataSensitivity { get; set; }
    public EstimatedRecordsEnum PotentialRecordsExposure { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Website { get; set; }
    public string ServiceProvided { get; set; }
    public string DataStored { get; set; }
    public string Phone { get; set; }
    public string CountryCode { get; set; }
    public bool IsBusinessAssociate { get; set; }
    public AgreementTypeEnum? AgreementType { get; set; }
    public override async Task ValidateAsync()
    {
        // The validator is created per call and holds no request state, so repeated calls validate
        // whatever the properties hold at that moment.
        var validator = new UpdateServiceProviderDetailRequestValidator();
        ValidationResult = await validator.ValidateAsync(this);
    }
}

public class UpdateServiceProviderDetailRequestValidator : AbstractValidator<UpdateServiceProviderDetailRequest>
{
    public UpdateServiceProviderDetailRequestValidator()
    {
        // NotEmpty on a Guid rejects Guid.Empty, so an Id left at its default fails.
        RuleFor(x => x.Id)
          .NotEmpty().WithMessage("Service Provider ID is required.").WithName("Id");

        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Service Provider Name is required.").WithName("Name");

        // IsInEnum rejects numeric values the enum does not define, such as an arbitrary integer
        // cast to the enum.
        RuleFor(x => x.DataSensitivity)
            .IsInEnum().WithMessage("Data Sensitivity is required. Please select Standard ePHI or Highly Sensitive ePHI.")
            .WithName("DataSensitivity");

        RuleFor(x => x.PotentialRecordsExposure)
            .IsInEnum().WithMessage("Potential Records Exposure is required. Please select Less than 500 records or 500 records or more.")
            .WithName("PotentialRecordsExposure");

        RuleFor(x => x.Email)
            .NotEmpty().WithMessage("Email is required.")
            .EmailAddress().WithMessage("Email must be a valid email address.").WithName("Email");

        RuleFor(x => x.FirstName)
            .NotEmpty().WithMessage("Contact Name (First Name) is required.").WithName("FirstName");

        // Only Id, Name, DataSensitivity, PotentialRecordsExposure, Email, FirstName and Type have
        // rules; LastName, Website, Phone, CountryCode, AgreementType and the other fields are
        // accepted as sent.
        RuleFor(x => x.Type)
            .IsInEnum().WithMessage("Service Provider Type is required.").WithName("Type");
    }
}
