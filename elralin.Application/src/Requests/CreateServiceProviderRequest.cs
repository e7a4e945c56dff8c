/*
 * Carries a new service provider's company details, data-exposure ratings and contact person, and
 * validates them with the validator declared below. ValidateAsync builds that validator, runs it
 * and stores the result in ValidationResult.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;
using System;
using System.Threading.Tasks;

namespace elralin.Application.Requests
{
    public class CreateServiceProviderRequest : BaseRequestWithValidation
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public ServiceProviderTypeEnum Type { get; set; }
        public string ServiceProvided { get; set; }
        public string DataStored { get; set; }
        public DataSensitivityEnum DataSensitivity { get; set; }
        public EstimatedRecordsEnum PotentialRecordsExposure { get; set; }

        // Contact Person Details
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string CountryCode { get; set; }
        public AgreementTypeEnum? AgreementType { get; set; }

        public override async Task ValidateAsync()
        {
            var validator = new CreateServiceProviderRequestValidator();
            var result = await validator.ValidateAsync(this, CancellationToken.None);
            ValidationResult = result;
        }
    }

    public class CreateServiceProviderRequestValidator : AbstractValidator<CreateServiceProviderRequest>
    {
        public CreateServiceProviderRequestValidator()
        {
            // Only six fields are checked. Website, ServiceProvided, DataStored, LastName, Phone,
            // CountryCode and AgreementType may be empty or null.
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage("Service Provider Name is required.");

            // IsInEnum only rejects values that are not defined members of DataSensitivityEnum, so
            // a defined default value passes.
            RuleFor(x => x.DataSensitivity)
                .IsInEnum()
                .WithMessage("Data Sensitivity is required. Please select Standard ePHI or Highly Sensitive ePHI.");

            RuleFor(x => x.PotentialRecordsExposure)
                .IsInEnum()
                .WithMessage("Potential Records Exposure is required. Please select Less than 500 records or 500 records or more.");

            // A null email fails the required check, and a non-empty one must also pass the format
            // check.
            RuleFor(x => x.Email)
                .NotEmpty()
                .WithMessage("Email is required.")
                .EmailAddress()
                .WithMessage("Email must be a valid email address.");

            // Only the first name is required, though the message labels it as the contact name.
            RuleFor(x => x.FirstName)
                .NotEmpty()
                .WithMessage("Contact Name (First Name) is required.");

            RuleFor(x => x.Type)
                .IsInEnum()
                .WithMessage("Service Provider Type is required.");
        }
    }
}
