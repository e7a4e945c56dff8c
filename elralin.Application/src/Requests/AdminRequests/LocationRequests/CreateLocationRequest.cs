/*
 * Holds the fields an admin sends to create a location and checks them with FluentValidation.
 * ValidateAsync passes the request to LazyValidator with CreateLocationRequestValidator as its
 * type argument and stores the outcome in ValidationResult, so that property reflects this request
 * only after the call is awaited. The validator's constructor registers one rule chain for each of
 * the seven properties, and no rule reads another property.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using elralin.Application.Requests.AdminRequests.LocationRequests;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.LocationRequests;

public class CreateLocationRequest : BaseRequestWithValidation
{
    /// <summary>
    /// Not initialised, so it is null when the caller leaves it out; NotEmpty then fails, while
    /// MinimumLength lets null through.
    /// </summary>
    public string Name { get; set; }
    public string AddressLine1 { get; set; } = string.Empty;
    public Guid OrganizationId { get; set; }
    public string Country { get; set; }
    public string State { get; set; }
    public string City { get; set; }
    public string ZipCode { get; set; }

    public override async Task ValidateAsync()
    {
        // Overwrites any earlier ValidationResult, so calling again after changing a property
        // re-checks the new values.
        ValidationResult = await LazyValidator.ValidateAsync<CreateLocationRequestValidator>(this);
    }
}

/// <summary>
/// Name and OrganizationId are required. The address fields are optional, but if present each must
/// be at least 2 characters.
/// </summary>
public class CreateLocationRequestValidator : AbstractValidator<CreateLocationRequest>
{
    public CreateLocationRequestValidator()
    {
        // WithName fills {PropertyName} in both messages: an empty name gives "name is required.",
        // and "A" passes NotEmpty but fails with "The name length must not be less than 2
        // characters."
        RuleFor(req => req.Name)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .MinimumLength(2)
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("name");

        // For a Guid, NotEmpty rejects Guid.Empty, which is also the default value when the field
        // is omitted.
        RuleFor(req => req.OrganizationId)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("organization");
        
        // Additional Properties
        RuleFor(req => req.Country)
            .MinimumLength(2)
            .When(req => !string.IsNullOrWhiteSpace(req.Country))
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("country name");

        // When guards only this chain: null, empty or whitespace-only values skip it, "A" fails at
        // length 1, and "A " passes at length 2 since nothing is trimmed.
        RuleFor(req => req.State)
            .MinimumLength(2)
            .When(req => !string.IsNullOrWhiteSpace(req.State))
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("state name");

        RuleFor(req => req.City)
            .MinimumLength(2)
            .When(req => !string.IsNullOrWhiteSpace(req.City))
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("city name");

        RuleFor(req => req.ZipCode)
            .MinimumLength(2)
            .When(req => !string.IsNullOrWhiteSpace(req.ZipCode))
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("zip code");

        // AddressLine1 defaults to string.Empty, so leaving it out skips this rule.
        RuleFor(req => req.AddressLine1)
            .MinimumLength(2)
            .When(req => !string.IsNullOrWhiteSpace(req.AddressLine1))
            .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("address line 1");
    }
}
